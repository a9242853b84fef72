using UnityEngine;
using Xunit;

public class StartupTests
{
	[Fact]
	public void ReturningPlayerReachesTitle ()
	{
		ApplicationController controller = Game.StartReturning();

		Assert.Equal("Title", controller.currentLocation.viewName);
		Assert.Contains("ButtonPuzzles", PlayerHost.Show());
	}

	[Fact]
	public void FirstTimePlayerStartsInTheIntroLevel ()
	{
		ApplicationController controller = PlayerHost.Start("mobile", null, Game.NewPrefs());
		PlayerHost.Wait(2);

		Assert.Equal("Level", controller.currentLocation.viewName);
		Assert.Equal(0, ((ViewGame)controller.currentLocation).level.id);
	}
}
