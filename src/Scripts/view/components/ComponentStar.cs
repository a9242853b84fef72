/*
 * Spins its object about its local up axis at spinSpeed degrees per second.
 */
using UnityEngine;

public class ComponentStar : MonoBehaviour
{

	public float spinSpeed = 20;

	protected void Start()
	{

	}

	protected void Update()
	{
		transform.Rotate(Vector3.up, spinSpeed * Time.deltaTime);
	}


}
