/*
 * Loads display text and grouped help pages from XML text assets and serves them by id or group
 * name. Setup keeps entries tagged for the current platform (mobile for Platform.Mobile, web
 * otherwise) in one table and untagged entries in another. Entries tagged for the other platform
 * are dropped, so GetCopy can let a platform entry override the shared one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CopyController : MonoBehaviour
{
	private const string kCopyMissing = "[Not Found]";

	private static Hashtable _copyTable;
	private static Hashtable _platformTable;
	private static Dictionary<String, HelpVO[]> _helpGroups;
	
	protected void Awake ()
	{
		Setup();
	}
	
	private static void Setup ()
	{
		// Query XML
		_copyTable = new Hashtable();
		_platformTable = new Hashtable();

		string platform = (ApplicationController.platform == Platform.Mobile) ? "mobile" : "web";

		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(Resources.Load<TextAsset>("Data/copy").ToString());

		XmlNode doc = xmlDoc.LastChild;
		foreach (XmlNode node in doc.ChildNodes) {
			string id = node.Attributes["id"].InnerText;
			string nodePlatform = node.Attributes["platform"] != null ? node.Attributes["platform"].InnerText : null;
			string copy = node.InnerText;

			if (nodePlatform == platform) {
				// A repeated id within the same table makes Hashtable.Add throw.
				_platformTable.Add(id, copy);
			} else if (nodePlatform == null) {
				_copyTable.Add(id, copy);
			}
		}

		///// HELP LOAD /////
		_helpGroups = new Dictionary<string, HelpVO[]>();
		XmlDocument helpXmlDoc = new XmlDocument();
		helpXmlDoc.LoadXml(Resources.Load<TextAsset>("Data/help").ToString());
		
		XmlNode helpDoc = helpXmlDoc.LastChild;
		foreach (XmlNode node in helpDoc.ChildNodes) {
			string name = node.Attributes["name"].InnerText;
			int j = 0;
			HelpVO[] vo = new HelpVO[node.ChildNodes.Count];
			foreach (XmlNode pageNode in node.ChildNodes) {
				vo[j] = new HelpVO(pageNode, name);
				j++;
			}
			_helpGroups.Add(name, vo);
		}
	}

	public static string GetCopy (string id)
	{
		if (_copyTable == null) {
			// Setup CopyController
			Setup();
		}

		// Lookup order is platform table, then shared table, then the missing-copy marker, so an
		// unknown id returns the marker.
		return _platformTable.ContainsKey(id) ? _platformTable[id].ToString() : _copyTable.ContainsKey(id) ? _copyTable[id].ToString() : kCopyMissing;
	}

	public static HelpVO[] GetHelpForGroup(string groupName)
	{
		// Unlike GetCopy, this does not run Setup, and it throws KeyNotFoundException for an
		// unknown group.
		return _helpGroups[groupName];
	}
}
