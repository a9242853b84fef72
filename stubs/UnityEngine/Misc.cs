// Stand-in for UnityEngine (Unity 4): SystemInfo, Social (UnityEngine.SocialPlatforms), TextAsset, UnityEngine.Serialization. Not Unity; a small working replacement.
// SystemInfo describes this machine as far as .NET tells it; there is no graphics device (nothing is drawn), so it reports Unity's null device.
// Social never signs in: no sign-in service is rebuilt.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum NPOTSupport { None, Restricted, Full }

	public static class SystemInfo
	{
		private static string FirstLine(string path, string prefix)
		{
			try
			{
				if (!File.Exists(path)) return null;
				string line = File.ReadLines(path).FirstOrDefault(l => l.StartsWith(prefix));
				string v = line == null ? null : line.Substring(prefix.Length).Trim(' ', '\t', ':');
				return string.IsNullOrEmpty(v) ? null : v;
			}
			catch (IOException) { return null; }
			catch (UnauthorizedAccessException) { return null; }
		}

		public static string operatingSystem { get { return RuntimeInformation.OSDescription + " " + (Environment.Is64BitOperatingSystem ? "64bit" : "32bit"); } }
		/// <summary>
		/// Where /proc/cpuinfo is missing, as off Linux, this falls back to an architecture name
		/// such as X64, while Unity names the processor model.
		/// </summary>
		public static string processorType { get { return FirstLine("/proc/cpuinfo", "model name") ?? RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		/// <summary>
		/// Reports the megabytes the .NET garbage collector may use, which a container or heap
		/// limit can hold below the machine's RAM; Unity reports physical memory.
		/// </summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static string deviceModel { get { return FirstLine("/sys/class/dmi/id/product_name", "") ?? "PC"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }

		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = FirstLine("/etc/machine-id", "") ?? Environment.MachineName;
				using (SHA1 sha = SHA1.Create()) return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(id))).ToLowerInvariant();
			}
		}

		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int maxTextureSize { get { return 0; } }
		public static NPOTSupport npotSupport { get { return NPOTSupport.None; } }
		public static int supportedRenderTargetCount { get { return 0; } }
		public static bool supports3DTextures { get { return false; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsRenderTextures { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
		public static bool supportsVibration { get { return false; } }
	}

	public static class Social
	{
		private class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }
			public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		}

		private static readonly ILocalUser _localUser = new LocalUser();

		public static ILocalUser localUser { get { return _localUser; } }
		public static void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
		/// <summary>
		/// Only writes a console line; Unity opens the platform's achievements screen.
		/// </summary>
		public static void ShowAchievementsUI() { Console.WriteLine("[ShowAchievementsUI] no user signed in"); }
	}

	public class TextAsset : Object
	{
		public TextAsset() { text = ""; }
		public TextAsset(string text) { this.text = text ?? ""; }
		public string text { get; internal set; }
		public override string ToString() { return text; }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement { }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		/// <summary>
		/// The old name is dropped, while Unity's attribute keeps it in an oldName property.
		/// </summary>
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}
