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
			Assert.Equal(Vector3.one, title.GetComponent<TitleScreen>().transform.GetChild(0).localScale);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "settings.prefs")));
		}

		[Fact]
		public void SavedSettingsAreWhatLoadReadsBack()
		{
			Boot.Start(10);
			GameSettings.SetVolumes(40, 70);
			GameSettings.Save();
			AudioListener.volume = 1f;
			Music.volumeMultiplier = 1f;
			Boot.Start(10, fresh: false);
			Assert.Equal(40, GameSettings.CurrentSettings.volume);
			Assert.Equal(0.4f, AudioListener.volume, 3);
			Assert.Equal(0.7f, Music.volumeMultiplier, 3);
		}
	}
}
