using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

// Static helpers shared by both parts: settings ini, clocks, random numbers, coroutines, platform,
// small Unity helpers, and the text scanning the menu scripts, ini and text files are parsed with.
// Text positions follow one rule: -1 means "past the end", and every scanner hands -1 back as it is.
public static class Helpers
{
	#region State

	// The settings ini (Tennis.ini or the profile's ini), set up by CGameSys.LoadConfiguration.
	public static IniFile Settings;
	// The stats ini; LoopTracker writes its loop counters there when one is set.
	public static IniFile m_pStats;
	// Start-up / loading stopwatch.
	public static ir hld = new ir();
	// The MonoBehaviour that runs the helpers' coroutines (CGameSys sets itself at start).
	public static MonoBehaviour m_pCurrent;
	// "InBrowser" setting of the 3D engine.
	public static bool hra;

	#endregion

	#region Clocks

	// Real time in seconds since start, unscaled (menus run while the game is paused).
	public static double RealTime { get { return Time.realtimeSinceStartup; } }
	// Real time in milliseconds since start.
	public static double CurrentTimeMs { get { return RealTime * 1000.0; } }
	// Game time in seconds: advanced once a frame by Tick while the game is active, unscaled.
	public static double GameTime;

	// Per-frame tick, from CGameSys.Update.
	public static void Tick(bool active)
	{
		if (active)
			GameTime += Time.unscaledDeltaTime;
	}

	// Build date: the day this assembly was built.
	private static DateTime BuildDate { get { return System.IO.File.GetLastWriteTime(typeof(Helpers).Assembly.Location); } }
	public static int BuildYear { get { return BuildDate.Year; } }
	public static int BuildMonth { get { return BuildDate.Month; } }
	public static int BuildDay { get { return BuildDate.Day; } }

	#endregion

	#region Random

	// The helpers' own generator (seeded from the clock by CGameSys.LoadConfiguration).
	public static TausRandom Generator = new TausRandom();
	// Spare seed drawn at start.
	public static uint SpareSeed;

	// Random float in [0, max).
	public static float RandomFloat(float max)
	{
		return UnityEngine.Random.Range(0f, max);
	}

	// Random int in [0, n).
	public static int RandomInt(int n)
	{
		return UnityEngine.Random.Range(0, n);
	}

	// Seed taken from the clock.
	public static long ClockSeed()
	{
		return DateTime.Now.Ticks;
	}

	// Random float in [-1, 1).
	public static float RandomSigned()
	{
		return UnityEngine.Random.Range(-1f, 1f);
	}

	// Normal spread around center with standard deviation sigma, cut at +-limit.
	public static float RandomSpread(float center, float limit, float sigma)
	{
		float u = 1f - UnityEngine.Random.value * 0.999999f;
		float gauss = Mathf.Sqrt(-2f * Mathf.Log(u)) * Mathf.Cos(2f * Mathf.PI * UnityEngine.Random.value);
		return center + Mathf.Clamp(gauss * sigma, -limit, limit);
	}

	#endregion

	#region System

	public static Coroutine StartCoroutine(IEnumerator routine)
	{
		return m_pCurrent.StartCoroutine(routine);
	}

	public static void StopCoroutine(Coroutine routine)
	{
		m_pCurrent.StopCoroutine(routine);
	}

	// Opens an address; with lookForFile, a target that names an existing file (a document such
	// as "Doc/Order.html") is opened as a file address.
	public static void OpenAddress(string target, bool lookForFile)
	{
		string file = lookForFile ? DataFile.FindExistingFile(target) : null;
		Application.OpenURL(file != null ? "file:///" + System.IO.Path.GetFullPath(file).Replace('\\', '/') : target);
	}

	public static void Quit()
	{
		Application.Quit();
	}

	// Platform tag sent to the servers.
	public static string PlatformTag()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsEditor: return "Win";
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.OSXEditor: return "Mac";
			default: return "Linux";
		}
	}

	// Platform number.
	public static int PlatformNumber()
	{
		return (int)Application.platform;
	}

	// Path of the player log.
	public static string PlayerLogPath()
	{
		return Application.consoleLogPath;
	}

	// The full game is unlocked when not in trial.
	public static bool IsUnlocked { get { return !CGameSys.m_Trial; } }

	// Tour 0 is the men's tour, 1 the women's.
	public static bool IsWomensTour(int tourIndex)
	{
		return tourIndex != 0;
	}

	// Hidden value: per the hidden-strings rule no encoding is written, the value is handed back unchanged.
	public static double Encode(int value)
	{
		return value;
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T t = a;
		a = b;
		b = t;
	}

	public static int ToInt(bool value)
	{
		return value ? 1 : 0;
	}

	#endregion

	#region Unity helpers

	public static void SetLayerRecursive(Transform t, int layer)
	{
		t.gameObject.layer = layer;
		for (int i = 0; i < t.childCount; i++)
			SetLayerRecursive(t.GetChild(i), layer);
	}

	public static void SetLayer(Transform t, int layer)
	{
		t.gameObject.layer = layer;
	}

	// Extents of the bounds of all renderers under go.
	public static Vector3 RendererExtents(GameObject go)
	{
		Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
			return Vector3.zero;
		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; i++)
		{
			bounds.Encapsulate(renderers[i].bounds.min);
			bounds.Encapsulate(renderers[i].bounds.max);
		}
		return bounds.extents;
	}

	public static void SetProbeUsage(Transform t, UnityEngine.Rendering.LightProbeUsage light, UnityEngine.Rendering.ReflectionProbeUsage reflection)
	{
		foreach (Renderer renderer in t.GetComponentsInChildren<Renderer>(true))
		{
			renderer.lightProbeUsage = light;
			renderer.reflectionProbeUsage = reflection;
		}
	}

	public static void DestroyObject(ref GameObject obj)
	{
		if (obj != null)
			UnityEngine.Object.Destroy(obj);
		obj = null;
	}

	// A texture from Resources is shared with the engine and is only dropped, not destroyed.
	public static void DestroyTexture(ref Texture2D texture, bool fromResources)
	{
		if (texture != null && !fromResources)
			UnityEngine.Object.Destroy(texture);
		texture = null;
	}

	// Loads a TGA file (true colour or grey, plain or RLE, origin at bottom or top) into texture.
	public static bool LoadTga(Texture2D texture, DataFile file, string path, bool markNonReadable)
	{
		byte[] data = file.ReadRemainingBytes();
		int type = data.Length > 18 ? data[2] & ~8 : 0;
		int bytes = data.Length > 18 ? data[16] / 8 : 0;
		if (type != 2 && type != 3 || bytes != 1 && bytes != 3 && bytes != 4)
		{
			Debug.LogWarningFormat("Warning: unsupported TGA file '{0}'", path);
			return false;
		}
		int width = data[12] | data[13] << 8, height = data[14] | data[15] << 8;
		bool rle = (data[2] & 8) != 0;
		Color32[] pixels = new Color32[width * height];
		int pos = 18 + data[0] + (data[1] != 0 ? (data[5] | data[6] << 8) * ((data[7] + 7) / 8) : 0);
		bool topDown = (data[17] & 0x20) != 0;
		for (int n = 0; n < pixels.Length && pos < data.Length;)
		{
			// RLE packets: a header byte gives a count and whether one pixel is repeated.
			int count = 1;
			bool repeat = false;
			if (rle)
			{
				count = (data[pos] & 0x7F) + 1;
				repeat = (data[pos++] & 0x80) != 0;
			}
			for (int k = 0; k < count && n < pixels.Length && pos + bytes <= data.Length; k++, n++)
			{
				int p = repeat ? pos : pos + k * bytes;
				byte a = bytes == 4 ? data[p + 3] : (byte)255;
				Color32 c = bytes == 1 ? new Color32(data[p], data[p], data[p], 255) : new Color32(data[p + 2], data[p + 1], data[p], a);
				int row = n / width;
				pixels[(topDown ? height - 1 - row : row) * width + n % width] = c;
			}
			pos += repeat ? bytes : count * bytes;
		}
		texture.Resize(width, height);
		texture.SetPixels32(pixels);
		texture.Apply(true, markNonReadable);
		return true;
	}

	#endregion

	#region Text

	// Character at i, or '\0' outside the string.
	public static char CharAt(string s, int i)
	{
		return (s != null && i >= 0 && i < s.Length) ? s[i] : '\0';
	}

	// Skips spaces and tabs (never a line break); -1 at the end of the text.
	public static int SkipBlanks(string s, int pos)
	{
		if (pos < 0)
			return -1;
		while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t'))
			pos++;
		return pos < s.Length ? pos : -1;
	}

	// Start of the line after pos; -1 when there is none.
	public static int NextLine(string s, int pos)
	{
		if (pos < 0)
			return -1;
		pos = s.IndexOf('\n', pos);
		return (pos < 0 || pos + 1 >= s.Length) ? -1 : pos + 1;
	}

	// Reads one token of the line: a "quoted text" (quotes removed) or a run up to the next blank or
	// line break. An empty token means the line is used up. skipBlanks skips the blanks before it;
	// lower gives it in lower case. pos ends after the token.
	public static string ReadToken(string s, ref int pos, bool skipBlanks = true, bool lower = false)
	{
		if (pos < 0)
			return string.Empty;
		if (skipBlanks)
			SkipBlanks(s, ref pos);
		int start = pos;
		string token;
		if (pos < s.Length && s[pos] == '"')
		{
			start = ++pos;
			while (pos < s.Length && s[pos] != '"' && s[pos] != '\n' && s[pos] != '\r')
				pos++;
			token = s.Substring(start, pos - start);
			if (pos < s.Length && s[pos] == '"')
				pos++;
		}
		else
		{
			while (pos < s.Length && s[pos] != ' ' && s[pos] != '\t' && s[pos] != '\n' && s[pos] != '\r')
				pos++;
			token = s.Substring(start, pos - start);
		}
		return lower ? token.ToLowerInvariant() : token;
	}

	static void SkipBlanks(string s, ref int pos)
	{
		while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t'))
			pos++;
	}


	// First word of a script line (keyword or #directive), in lower case.
	public static string ReadKeyword(string s, ref int pos)
	{
		return ReadToken(s, ref pos, true, true);
	}

	// Reads up to stop or the end of the line, trailing blanks dropped; pos ends on the stop character.
	public static string ReadUntil(string s, ref int pos, bool skipBlanks, char stop)
	{
		if (pos < 0)
			return string.Empty;
		if (skipBlanks)
			SkipBlanks(s, ref pos);
		int start = pos;
		while (pos < s.Length && s[pos] != stop && s[pos] != '\n' && s[pos] != '\r')
			pos++;
		return s.Substring(start, pos - start).TrimEnd(' ', '\t');
	}

	// Splits at any of the separators; parts are trimmed and empty parts left out.
	public static string[] SplitTrimmed(string s, params char[] separators)
	{
		string[] parts = s.Split(separators);
		int count = 0;
		for (int i = 0; i < parts.Length; i++)
		{
			parts[i] = parts[i].Trim();
			if (parts[i].Length > 0)
				parts[count++] = parts[i];
		}
		Array.Resize(ref parts, count);
		return parts;
	}

	// Removes one pair of surrounding quotes.
	public static string StripQuotes(string s)
	{
		return (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') ? s.Substring(1, s.Length - 2) : s;
	}

	// Position of the '{' opening a block, expected as the next thing from pos; -1 if it is not there.
	public static int FindOpeningBracket(string s, int pos)
	{
		if (pos < 0)
			return -1;
		while (pos < s.Length && char.IsWhiteSpace(s[pos]))
			pos++;
		return (pos < s.Length && s[pos] == '{') ? pos : -1;
	}

	// Integer at start (optional blanks and sign, then digits up to the first other character); 0 if none.
	public static int ParseLeadingInt(string s, int start = 0)
	{
		int pos = SkipBlanks(s, start);
		if (pos < 0)
			return 0;
		bool negative = s[pos] == '-';
		if (negative || s[pos] == '+')
			pos++;
		int value = 0;
		for (; pos < s.Length && s[pos] >= '0' && s[pos] <= '9'; pos++)
			value = value * 10 + (s[pos] - '0');
		return negative ? -value : value;
	}

	// Hexadecimal number ("FF8000FF", "0xFF", "#FF"); false if it isn't one.
	public static bool TryParseHex(string s, out uint value)
	{
		value = 0;
		int pos = (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) ? 2 : (s.StartsWith("#") ? 1 : 0);
		if (pos >= s.Length)
			return false;
		return uint.TryParse(s.Substring(pos), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
	}

	// Number as text, up to three decimals: 0.5 gives "0.5", 3 gives "3".
	public static string FormatNumber(double value)
	{
		return value.ToString("0.###", CultureInfo.InvariantCulture);
	}

	// Amount with thousands separators and a unit: 12500, " $" gives "12,500 $".
	public static string FormatAmount(int amount, string unit)
	{
		return amount.ToString("N0", CultureInfo.InvariantCulture) + unit;
	}

	// "key = value" ini lines, indented by indent tabs.
	public static string IniLine(string key, string value, int indent)
	{
		return new string('\t', indent) + key + " = " + value + "\n";
	}

	public static string IniFloatLine(string key, float value, int indent)
	{
		return IniLine(key, value.ToString(CultureInfo.InvariantCulture), indent);
	}

	// Ends with (exact case).
	public static bool EndsWithExact(string s, string suffix)
	{
		return s.EndsWith(suffix, StringComparison.Ordinal);
	}

	// value found in s at index (exact case).
	public static bool MatchesAt(string s, string value, int index = 0)
	{
		return index >= 0 && index + value.Length <= s.Length && string.CompareOrdinal(s, index, value, 0, value.Length) == 0;
	}

	// Starts with, ignoring case.
	public static bool StartsWithIgnoreCase(string s, string prefix)
	{
		return s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
	}

	// Contains value from start on, ignoring case.
	public static bool StringContains(string s, string value, int start)
	{
		return s.IndexOf(value, start, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	// Number of c in s.
	public static int CountChar(string s, char c)
	{
		int count = 0;
		foreach (char k in s)
			if (k == c)
				count++;
		return count;
	}

	// Sorted copy.
	public static string[] SortedCopy(string[] items)
	{
		string[] sorted = (string[])items.Clone();
		Array.Sort(sorted, StringComparer.OrdinalIgnoreCase);
		return sorted;
	}

	// Looking back from before end, the last place one of symbols occurs (the first of symbols wins
	// at a place); length gets its length. -1 and 0 when there is none.
	public static int LastSymbolBefore(string s, string[] symbols, int end, out int length)
	{
		for (int i = end - 1; i >= 0; i--)
		{
			foreach (string symbol in symbols)
			{
				if (i + symbol.Length <= end && string.CompareOrdinal(s, i, symbol, 0, symbol.Length) == 0)
				{
					length = symbol.Length;
					return i;
				}
			}
		}
		length = 0;
		return -1;
	}

	// Rewrites the "/Section/Key" references of an expression into the "{Section.Key}" form the
	// evaluator reads: "/Video/Quality*2" gives "{Video.Quality}*2". A '/' after a name, number, ')'
	// or '}' stays a division; quoted and braced text is left as it is.
	public static string RewriteSettingReferences(string text)
	{
		if (text.IndexOf('/') < 0)
			return text;
		StringBuilder sb = new StringBuilder(text.Length + 4);
		bool quoted = false;
		int braces = 0;
		for (int i = 0; i < text.Length;)
		{
			char c = text[i];
			if (c == '"')
				quoted = !quoted;
			else if (!quoted && c == '{')
				braces++;
			else if (!quoted && c == '}' && braces > 0)
				braces--;
			else if (!quoted && braces == 0 && c == '/' && IsPathStart(text, i))
			{
				int section = i + 1, sectionEnd = SkipName(text, section);
				int key = sectionEnd + 1, keyEnd = SkipName(text, key);
				if (sectionEnd > section && CharAt(text, sectionEnd) == '/' && keyEnd > key)
				{
					sb.Append('{').Append(text, section, sectionEnd - section).Append('.').Append(text, key, keyEnd - key).Append('}');
					i = keyEnd;
					continue;
				}
			}
			sb.Append(c);
			i++;
		}
		return sb.ToString();
	}

	private static int SkipName(string s, int pos)
	{
		while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '$'))
			pos++;
		return pos;
	}

	private static bool IsPathStart(string s, int pos)
	{
		do
			pos--;
		while (pos >= 0 && s[pos] == ' ');
		return pos < 0 || "+-*^:<>=(,".IndexOf(s[pos]) >= 0;
	}

	// Cleans a text file before it is parsed line by line: removeReturns drops '\r', trimLines trims
	// blanks at both ends of each line, dropEmptyLines leaves out empty lines and removeComments
	// removes "//" line and "/* */" block comments (not inside quotes, nor the "//" of "http://").
	public static string CleanText(string text, bool removeReturns = true, bool trimLines = true, bool dropEmptyLines = true, bool removeComments = true)
	{
		List<string> lines = new List<string>();
		bool inBlock = false;
		foreach (string raw in text.Split('\n'))
		{
			string line = removeReturns ? raw.Replace("\r", string.Empty) : raw;
			if (removeComments)
				line = RemoveComments(line, ref inBlock);
			if (trimLines)
				line = line.Trim(' ', '\t');
			if (!dropEmptyLines || line.Length > 0)
				lines.Add(line);
		}
		return string.Join("\n", lines);
	}

	private static string RemoveComments(string line, ref bool inBlock)
	{
		StringBuilder sb = new StringBuilder(line.Length);
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			if (inBlock)
			{
				int end = line.IndexOf("*/", i, StringComparison.Ordinal);
				if (end < 0)
					break;
				inBlock = false;
				i = end + 1;
				continue;
			}
			char c = line[i];
			if (c == '"')
				quoted = !quoted;
			else if (!quoted && c == '/' && CharAt(line, i + 1) == '/' && CharAt(line, i - 1) != ':')
				break;
			else if (!quoted && c == '/' && CharAt(line, i + 1) == '*')
			{
				inBlock = true;
				i++;
				continue;
			}
			sb.Append(c);
		}
		return sb.ToString();
	}

	// Replaces the characters not allowed in a file name by '_'.
	public static string SafeFileName(string name, char[] invalid)
	{
		StringBuilder sb = new StringBuilder(name);
		for (int i = 0; i < sb.Length; i++)
			if (Array.IndexOf(invalid, sb[i]) >= 0)
				sb[i] = '_';
		return sb.ToString();
	}

	// Hidden strings: per the project's rule no decoder is written; the text is handed back unchanged.
	public static string cyf(string s)
	{
		return s;
	}

	// Inserts insert after the first separator of text (the exception's message line), or at the end.
	public static string BugFixPath(string text, string separator, string insert)
	{
		int pos = text.IndexOf(separator, StringComparison.Ordinal);
		return pos < 0 ? text + separator + insert : text.Insert(pos + separator.Length, insert);
	}

	#endregion
}
