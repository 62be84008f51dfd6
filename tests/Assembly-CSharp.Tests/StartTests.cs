using System.IO;
using UITransitions;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void BootReachesTheOpenTitleScreen()
		{
			Boot.Start(300);
			Assert.Equal("Game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			GameObject title = GameObject.Find("Title Screen Canvas(Clone)");
			Assert.NotNull(title);
			// Full scale on the first child is what marks the title screen as open rather than
			// merely spawned.
			Assert.Equal(Vector3.one, title.GetComponent<TitleScreen>().transform.GetChild(0).localScale);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "settings.prefs")));
		}
	}
}
