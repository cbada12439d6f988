// Stand-in for UnityEngine's Screen, Resolution and Display (Unity is not available here): a 1280x720 window whose mode the game may change, on one display unless GAME_DISPLAYS gives a larger count.
using System;

namespace UnityEngine
{
	public struct Resolution : IEquatable<Resolution>
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public bool Equals(Resolution other)
		{
			return width == other.width && height == other.height && refreshRate == other.refreshRate;
		}

		public override bool Equals(object obj) { return obj is Resolution r && Equals(r); }
		public override int GetHashCode() { return (width * 31 + height) * 31 + refreshRate; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		private const int DisplayWidth = 1920;
		private const int DisplayHeight = 1080;
		private const int DisplayRefreshRate = 60;

		private static int screenWidth = 1280;
		private static int screenHeight = 720;
		private static bool isFullScreen;

		public static int width { get { return screenWidth; } }
		public static int height { get { return screenHeight; } }

		public static bool fullScreen
		{
			get { return isFullScreen; }
			set { isFullScreen = value; }
		}

		/// <summary>The display's own mode (the desktop).</summary>
		public static Resolution currentResolution
		{
			get { return new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = DisplayRefreshRate }; }
		}

		/// <summary>The modes the display offers, smallest first.</summary>
		public static Resolution[] resolutions
		{
			get
			{
				return new[]
				{
					new Resolution { width = 1280, height = 720, refreshRate = DisplayRefreshRate },
					new Resolution { width = 1600, height = 900, refreshRate = DisplayRefreshRate },
					new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = DisplayRefreshRate },
				};
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			if (width <= 0 || height <= 0) return;
			screenWidth = width;
			screenHeight = height;
			isFullScreen = fullscreen;
		}
	}

	/// <summary>The monitors: as many as GAME_DISPLAYS says (one when unset); the first is the main one, always active.</summary>
	public class Display
	{
		public static Display[] displays { get; } = Connected();
		public static Display main { get { return displays[0]; } }

		public bool active { get; private set; }

		public void Activate()
		{
			active = true;
		}

		private static Display[] Connected()
		{
			int count;
			int.TryParse(Environment.GetEnvironmentVariable("GAME_DISPLAYS"), out count);
			Display[] all = new Display[Math.Max(1, count)];
			for (int i = 0; i < all.Length; i++)
			{
				all[i] = new Display { active = i == 0 };
			}
			return all;
		}
	}
}
