/*
 * Resolves the game's file paths and opens files on a priority chain. A relative path is tried
 * under the persistent data path first, then as given, then under each Mod folder in ModFolderList
 * order, and finally as a Unity Resources asset. DataFile instances wrap a stream with a
 * BinaryReader and/or BinaryWriter for typed reads and writes. LoadModConfiguration has to run
 * before Mod lookups can find anything, because it fills ModFolderList and OrderedFolders from the
 * Mods ini, the local Mods subfolders and the Steam workshop items. Every open overwrites the
 * static CurrentFile, CurrentPath, CurrentFileTime and FileOpened fields, and LoadTexture
 * overwrites LoadedFromResources, so these fields describe only the most recent call.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.IO.Compression;
using System;
using System.Text;

/// <summary>
/// A handle is built by OpenFileInternal or OpenWriteStream, which choose the reader and writer
/// from the access mode. A handle loaded from Resources has a Reader over a memory or string source
/// but no BaseStream, so the length and position methods fall back to Reader or contentLength.
/// </summary>
public class DataFile
{
	// Variables used to make Mods possible
	public static ModList ModFolderList = new ModList();	// empty until LoadModConfiguration (stays empty with -ModsIni #None#)
	/// <summary>
	/// Holds the local Mod subfolders first, then the workshop items in state Agree. It is sized
	/// from the folder count plus the count that CSteam.RefreshWorkshopItems returned.
	/// ImportModPath reorders the slots as Mods are loaded.
	/// </summary>
	public static WorkshopItem2[] OrderedFolders = null;
	/// <summary>
	/// Workshop items that were not ready when the ini was processed. The list is created on first
	/// use and only appended to here.
	/// </summary>
	public static List<WorkshopItem> PendingItems;
	/// <summary>
	/// The order matters: LoadTextureFile takes the first extension that opens, so a .jpg hides a
	/// .png or .tga with the same base name.
	/// </summary>
	private static readonly string[] TextureExtensions = new string[] {".jpg", ".png", ".tga"};
	/// <summary>
	/// Mod textures whose names have no Resources counterpart. LoadAllTextures fills the list and
	/// clears it before returning.
	/// </summary>
	private static ModList ModTextures = new ModList();
	/// <summary>
	/// The Mods ini. LoadModConfiguration replaces it unless -ModsIni is #None#.
	/// </summary>
	public static IniFile ConfigFile = new IniFile();

	/// <summary>
	/// A ModTextures node that pairs a texture name, without its extension, with the loaded
	/// texture.
	/// </summary>
	public class CachedTexture : ChainNode
	{
		public string TextureName;
		public UnityEngine.Texture2D Texture;
	}

	// class members
	public Stream BaseStream = null;
	/// <summary>
	/// Set for Read and ReadWrite access and for Resources-backed handles. It is null on write-only
	/// handles, so every Read method needs read access.
	/// </summary>
	public BinaryReader Reader;
	/// <summary>
	/// Set only for Write or ReadWrite access. Every Write method needs it.
	/// </summary>
	BinaryWriter binaryWriter;
	/// <summary>
	/// The length of Resources-backed content: characters for text, bytes for binary. GetLength
	/// uses it only when BaseStream is null.
	/// </summary>
	long contentLength = 0L;
	/// <summary>
	/// Copied from CurrentFileTime when a file is opened from disk. It stays at the default for
	/// Resources-backed and write handles.
	/// </summary>
	System.DateTime fileTime;

	/// <summary>
	/// LoadAllTextures uses this prefix to mark array entries already replaced by a Mod, so a later
	/// Mod with the same file does not replace them again. The prefix is stripped before the array
	/// is returned.
	/// </summary>
	private const string ModdedPrefix = "#Modded#";

	// Properties for Texture, TextAsset and File
	public static bool LoadedFromResources = false;
	/// <summary>
	/// Reset to false on each OpenFileInternal call. Set to true once a file on disk was located.
	/// It stays false when the lookup fell through to Resources or found nothing.
	/// </summary>
	public static bool FileOpened = false;
	public static FileInfo CurrentFile;
	public static string CurrentPath;
	public static System.DateTime CurrentFileTime;

	public static System.DateTime GetBuildDate ()
	{
		return new System.DateTime (Helpers.BuildYear, Helpers.BuildMonth, Helpers.BuildDay);
	}

	/// <summary>
	/// Decides whether the persistent data path and the Mod folders apply to a path. For example,
	/// "Data/units.txt" is relative, while "/home/x", "~/x" and "C:/x" are not.
	/// </summary>
	public static bool IsRelativePath(string path)
	{
		// A path is a path if it starts with /, X:, or ~ - that means it's never a Mod
		char first = Helpers.CharAt (path, 0);
		// A second character of ':' catches drive-letter paths such as "D:".
		if (first == '/' || first == '~' || (Helpers.CharAt (path, 1) == ':'))
			return false;

		return true;
	}
	
	// Mods: Reset and refresh list of mods
	public static string LoadModConfiguration (string steamPrefix = "Steam->")
	{
		// Read in command line options and get name of optional Mod ini file
		string[] args = System.Environment.GetCommandLineArgs ();
		// Returns the Profile value from the [Mod] section, or null when the ini has none or when
		// -ModsIni is #None#. In the #None# case ModFolderList, OrderedFolders and ConfigFile are
		// left unchanged.
		string iniName = null;
		string profile = null;
		// Workshop items are refreshed first because the size of OrderedFolders, the <All> entry
		// and the Steam-> entries all read CSteam.m_WorkshopItem.
		int itemCount = CSteam.RefreshWorkshopItems ();
		if (args != null) {
			// The loop stops one short of the end so that args[index + 1] always exists. A
			// trailing -ModsIni with no value is ignored, and the first match wins, compared
			// case-insensitively.
			for (int index = 0; index < args.Length - 1; index++) {
				if (string.Compare (args [index], "-ModsIni", true) == 0) {
					iniName = args [index + 1];
					break;
				}
			}
		}

		// Load Mod ini file or create one if no name given
		if (iniName == null || string.Compare (iniName, "#None#", true) != 0) {
			if (iniName == null) {
				// With no -ModsIni, a default Mods.ini with BasePath "Mods" and Load "<All>" is
				// written when FileExists does not find it under the persistent data path.
				ConfigFile = new IniFile ("Mods.ini");
				if (!FileExists ("Mods.ini")) {
					ConfigFile.SetString ("Mod", "BasePath", "Mods");
					ConfigFile.SetString ("Mod", "Load", "<All>");
					ConfigFile.Save (null);
				}
			} else {
				ConfigFile = new IniFile (iniName, true);
			}

			string basePath = ConfigFile.GetString ("Mod", "BasePath", "Mods");
			string loadList = ConfigFile.GetString ("Mod", "Load", "<All>");
			profile = ConfigFile.GetString ("Mod", "Profile", null);

			// Create list of all subfolders in Mod folder + all subscribed UGC
			basePath = ResolvePath (basePath, true);
			CreateFolder (basePath);
			basePath += "/";
			// resolve is false because basePath is already absolute. The subfolders come back as
			// full paths with forward slashes.
			string[] folders = GetSubDirectories (basePath, "*.*", false);
			// OrderedFolders is rebuilt only when a folder or workshop item exists. Otherwise it
			// keeps its previous value.
			if ((folders != null && folders.Length > 0) || itemCount > 0) {
				int folderCount = folders != null ? folders.Length : 0;
				// Local folders fill the first folderCount slots. Subscribed items in state Agree
				// follow in m_WorkshopItem order, each keeping its item as Parent.
				OrderedFolders = new WorkshopItem2 [itemCount + folderCount];
				if (folders != null) {
					for (int index = 0; index < folders.Length; index++)
						OrderedFolders [index] = new WorkshopItem2 (folders [index] + "/");
				}
				if(CSteam.m_WorkshopItem != null){
					int slot = folderCount;
					for (int index = 0; index < CSteam.m_WorkshopItem.Length; index++) {
						WorkshopItem subscribed = CSteam.m_WorkshopItem [index];
						if (subscribed.m_DescOk == WorkshopItem.WorkshopItemState.Agree) {
							OrderedFolders [slot] = new WorkshopItem2 (subscribed.Tag + "/");
							OrderedFolders [slot++].Parent = subscribed;
						}
					}
				}
			}

			// Add the Mods listed in the ini file
			if (loadList != null) {
				// ModFolderList is rebuilt from scratch. The order in which entries are imported
				// below becomes the search order for every Mod lookup.
				ModFolderList = new ModList ();
				// Entries are handled left to right. A named entry that is already in the list is
				// moved to the end. For example, "<All>, B" with folders A, B and C gives A, C, B
				// when B's path matches its folder path.
				foreach (string entry in Helpers.SplitTrimmed(loadList, ',')) {
					// "<None>" is compared case-sensitively and adds nothing. "<All>" is compared
					// case-insensitively.
					if (string.Compare (entry, "<None>") != 0) {
						if (string.Compare (entry, "<All>", true) == 0) {
							// These folders already hold full paths, so no basePath is passed.
							// Workshop items in state NoFile are left out.
							if (folders != null) {
								for (int index = 0; index < folders.Length; index++)
									ImportModPath (folders [index]);
							}
							if (CSteam.m_WorkshopItem != null) {
								for (int index = 0; index < CSteam.m_WorkshopItem.Length; index++) {
									if (CSteam.m_WorkshopItem [index].m_DescOk != WorkshopItem.WorkshopItemState.NoFile)
										ImportWorkshopItem (CSteam.m_WorkshopItem [index]);
								}
							}
						} else if (Helpers.MatchesAt (entry, steamPrefix)) {
							// The text after the prefix is passed to FindWorkshopItem. An id that
							// is not found is skipped without a log entry.
							WorkshopItem found = CSteam.FindWorkshopItem (entry.Substring (steamPrefix.Length));
							if (found != null) {
								if (found.m_DescOk != WorkshopItem.WorkshopItemState.NoFile)
									ImportWorkshopItem(found, true);
								else
									UnityEngine.Debug.LogWarning ("CSteam.Item " + found.FileId + " isn't a Mod");
							}
						} else
							ImportModPath (entry, basePath, true);
					}
				}
			}
		}
		return profile;
	}

	// This is done because the Mod item probably won't be ready when we load the Mods ini file
	private static void ImportWorkshopItem(WorkshopItem item, bool moveToEnd = false)	// Import from Steam
	{
		// An item that is not ready is queued in PendingItems and is not added to ModFolderList
		// now. A ready item is imported by its Tag as a full path and keeps the item as Parent.
		if (!item.IsReady ()) {
			if (PendingItems == null)
				PendingItems = new List<WorkshopItem> ();
			PendingItems.Add (item);
			return;
		}
		ImportModPath (item.Tag, null, moveToEnd).Parent = item;
	}

	/// <summary>
	/// Looks up the folder by a case-insensitive match on its full path with a trailing '/', or
	/// appends a new entry. It then moves the matching OrderedFolders slot forward, so imported
	/// folders collect at the front in import order.
	/// </summary>
	private static WorkshopItem2 ImportModPath(string name, string basePath = null, bool moveToEnd = false)	// Import Mod Path
	{
		// Find it and create it if necessary
		string fullPath = name + "/";
		if (basePath != null)
			fullPath = basePath + fullPath;
		WorkshopItem2 folder = ModFolderList.First as WorkshopItem2;
		while (folder != null) {
			if (string.Compare (folder.Path, fullPath, true) == 0)
				break;
			folder = folder.Next as WorkshopItem2;
		}
		if (folder == null) {
			folder = new WorkshopItem2 (fullPath);
			ModFolderList.Add (folder);
		} else {
			// moveToEnd re-appends an existing entry only when its Previous is not null.
			if (moveToEnd && folder.Previous != null) {
				ModFolderList.Remove (folder);
				ModFolderList.Add (folder);
			}
		}

		// Move Mod name up the list in OrderedFolders
		for (int index = 0; OrderedFolders != null && index < OrderedFolders.Length; index++) {
			if (OrderedFolders [index].Path == folder.Path) {
				OrderedFolders [index].IsDirty = true;
				for (int target = index - 1; target >= -1; target--) {
					if (target < 0 || OrderedFolders [target].IsDirty) {
						if (target != index - 1)
							Helpers.Swap (ref OrderedFolders [target + 1], ref OrderedFolders [index]);
						break;
					}
				}
				break;
			}
		}

		// Return it
		return folder;
	}

	/// <summary>
	/// Creates a 0x0 ARGB32 texture with bilinear filtering, for LoadImage or LoadTga to resize and
	/// fill.
	/// </summary>
	public static UnityEngine.Texture2D CreateBlankTexture(bool mipChain=false, bool linear=false)
	{
		UnityEngine.Texture2D texture = new UnityEngine.Texture2D (0, 0, UnityEngine.TextureFormat.ARGB32, mipChain, linear);
		texture.filterMode = UnityEngine.FilterMode.Bilinear;
		return texture;
	}

	// Mods: Return list of textures from 'Resources.LoadAll' plus Mod textures
	public static UnityEngine.Texture2D[] LoadAllTextures(string folder)
	{
		// Returns the Resources textures, with same-named Mod files swapped in, followed by Mod
		// textures that have new names. Names match case-insensitively against Resources and
		// ignore the Mod file's extension.
		UnityEngine.Object[] originalObjectArray = UnityEngine.Resources.LoadAll (folder, typeof(UnityEngine.Texture2D));
		// Only relative folders are searched inside Mods.
		if (IsRelativePath(folder) && ModFolderList != null) {
			WorkshopItem2 mod = ModFolderList.First as WorkshopItem2;
			while (mod != null) {
				string modFolder = mod.Path + folder;
				foreach (string extension in TextureExtensions) {
					// searchMods is false because modFolder already includes the Mod's path, so
					// full file paths come back.
					string[] files = SearchFiles (modFolder, "*" + extension, false);
					if (files == null)
						continue;
					foreach (string file in files) {
						// Was this texture already added as Mod?
						string name = EnsureExtension (GetFileName (file), string.Empty);
						string moddedName = ModdedPrefix + name;
						int index = 0;
						// The first Mod in ModFolderList that has a file for a Resources name
						// replaces that entry and tags it with the prefix. Later Mods then hit the
						// moddedName check and leave the entry alone.
						for (; index < originalObjectArray.Length; index++) {
							if (string.Compare (originalObjectArray [index].name, name, true) == 0) {
								UnityEngine.Texture2D texture = DataFile.CreateBlankTexture ();
								DataFile modFile = DataFile.OpenFile (file, FileAccess.Read, false);
								texture.LoadImage (modFile.ReadRemainingBytes ());
								texture.name = ModdedPrefix + originalObjectArray [index].name;
								originalObjectArray [index] = texture;
								modFile.Close ();
								break;
							}
							if (string.Compare (originalObjectArray [index].name, moddedName, true) == 0)
								break;
						}
						// Any earlier break means the name is already handled against the
						// Resources array.
						if (index < originalObjectArray.Length)
							continue;
						
						// We will check if the texture was already added previously as HardMod to avoid problems if not closed properly
						DataFile.CachedTexture cached = ModTextures.First as DataFile.CachedTexture;
						while (cached != null) {
							if (cached.TextureName == name) {
								break;
							}
							cached = cached.Next as DataFile.CachedTexture;
						}
						if (cached == null) {
							DataFile textureFile = DataFile.OpenFile (file, FileAccess.Read, false);
							cached = new DataFile.CachedTexture ();
							cached.TextureName = name;
							cached.Texture = DataFile.CreateBlankTexture ();
							cached.Texture.LoadImage (textureFile.ReadRemainingBytes ());
							cached.Texture.name = name;
							ModTextures.Add (cached);
							textureFile.Close ();
						}
					}
				}
				mod = mod.Next as WorkshopItem2;
			}
		}
		// Resources entries keep their indexes, and the Mod-only textures follow them.
		Texture2D[] textures = new Texture2D[(originalObjectArray.Length + ModTextures.NodeCount)];
		for (int index = 0; index < originalObjectArray.Length; index++) {
			// Strips the marker so callers see the plain name. For example, "#Modded#icon" becomes
			// "icon".
			if (Helpers.MatchesAt (originalObjectArray [index].name, ModdedPrefix)) {
				originalObjectArray [index].name = originalObjectArray [index].name.Substring (ModdedPrefix.Length);
			}
			textures [index] = originalObjectArray [index] as Texture2D;
			// A Resources object that is not a Texture2D leaves a null slot and is only logged.
			if (textures [index] == null) {
				Debug.LogError ("Problem with " + originalObjectArray [index].name);
			}
		}
		if (ModTextures.NodeCount > 0) {
			int position = originalObjectArray.Length;
			DataFile.CachedTexture cached = ModTextures.First as DataFile.CachedTexture;
			while (cached != null) {
				textures [position++] = cached.Texture;
				cached = cached.Next as DataFile.CachedTexture;
			}
			// Cleared so the next call rebuilds it. After this, the cached textures are referenced
			// only from the returned array.
			ModTextures.Clear ();
		}
		return textures;
	}

	// Mods: Load texture file trying each known image extension
	public static UnityEngine.Texture2D LoadTextureFile(string path, bool mipChain, bool markNonReadable=true, bool linear=false)
	{
		// path has no extension, and each entry in TextureExtensions is appended in turn. OpenFile
		// gets searchMods false, so only the path itself is looked up. A zero-length file ends the
		// search with null instead of trying the next extension.
		foreach (string extension in TextureExtensions) {
			DataFile file = DataFile.OpenFile (path + extension, FileAccess.Read, false);
			if (file != null) {
				if (file.GetLength () == 0L) {
					file.Close ();
					return null;
				}
				UnityEngine.Texture2D texture = DataFile.CreateBlankTexture (mipChain, linear);
				// Helpers.LoadTga receives the open handle and reads from it itself.
				if (extension == ".tga") {
					// LoadImage covers PNG and JPG only, so .tga goes through Helpers.LoadTga.
					Helpers.LoadTga (texture, file, path, markNonReadable);
				} else {
					texture.LoadImage (file.ReadRemainingBytes (), markNonReadable);
				}
				// The name is the path without its extension, as passed in.
				texture.name = path;
				file.Close ();
				texture.anisoLevel = 6;
				return texture;
			}
		}
		return null;
	}

	// Mods: Load textfile
	public static string ReadAllText(string path, bool emptyIfMissing=false)
	{
		// On another thread we can't use Resources.Load, so we load it directly
		bool wasOnOtherThread = CGameSys.m_OnAnotherThread;
		CGameSys.m_OnAnotherThread = true;
		TextFileHandle file = DataFile.OpenTextFile (path);
		CGameSys.m_OnAnotherThread = wasOnOtherThread;
		if (file != null) {
			string text = file.ReadRemaining ();
			file.Close ();
			return text;
		} else if (!wasOnOtherThread) {
			UnityEngine.TextAsset asset = DataFile.LoadTextAsset (path, true);
			if (asset != null)
				return asset.text;
		}
		// With emptyIfMissing set, a missing file yields "" instead of null.
		return emptyIfMissing ? "" : null;
	}

	// Direct Mod access
	public static UnityEngine.Texture2D LoadTexture(string path, ref bool fromResources, bool required=false, bool mipChain=false, bool markNonReadable=true, bool linear=false)
	{
		// LoadedFromResources is copied right after the call, before any other load can overwrite
		// it.
		UnityEngine.Texture2D texture = DataFile.LoadTexture (path, required, mipChain, markNonReadable, linear);
		fromResources = DataFile.LoadedFromResources;
		return texture;
	}

	// Mods: Replacement for the old 'Resources.Load ()' for textures to support Mods; returns Mod texture first if found
	public static UnityEngine.Texture2D LoadTexture(string path, bool required=false, bool mipChain=false, bool markNonReadable=true, bool linear=false)
	{
		// Lookup order: the path itself (persistent data path first for relative paths, then as
		// given), then each Mod folder in list order, then Resources.Load. LoadedFromResources is
		// also set to true when Resources returns null and required is false.
		UnityEngine.Texture2D texture;
		texture = LoadTextureFile (path, mipChain, markNonReadable, linear);
		if (texture != null) {
			DataFile.LoadedFromResources = false;
			return texture;
		}
		if (ModFolderList != null && DataFile.IsRelativePath(path)) {
			WorkshopItem2 mod = ModFolderList.First as WorkshopItem2;
			while (mod != null) {
				texture = DataFile.LoadTextureFile (mod.Path + path, mipChain, markNonReadable, linear);
				if (texture != null) {
					DataFile.LoadedFromResources = false;
					return texture;
				}
				mod = mod.Next as WorkshopItem2;
			}
		}
		texture = UnityEngine.Resources.Load (path) as UnityEngine.Texture2D;
		// A required texture that is missing is replaced by Unity's shared white texture, so
		// callers never get null in that case.
		if (required && texture == null) {
			UnityEngine.Debug.LogWarningFormat ("Can't find texture '{0}'", new object[] { path });
			DataFile.LoadedFromResources = false;
			return UnityEngine.Texture2D.whiteTexture;
		}
		DataFile.LoadedFromResources = true;
		return texture;
	}

	// Insert '_Mod' in front of the file extension
	public static string GetModVariantName(string path)
	{
		// For example, "Data/units.txt" gives "Data/units_Mod.txt", and a path with no extension
		// gets "_Mod" appended.
		string extension = GetExtension (path);
		string baseName = (extension.Length > 0) ? path.Substring (0, path.Length - extension.Length) : path;
		return baseName + "_Mod" + extension;
	}

	// Generic file handler
	~DataFile() {
		// Close nulls each field it releases, so calling it again after an explicit Close does
		// nothing.
		this.Close();
	}

	// Close file handler
	public virtual void Close()
	{
		// The writer is flushed and closed first so that buffered data reaches the stream. The
		// reader and the stream follow, and each field is nulled so repeated calls do nothing.
		if (binaryWriter != null) {
			binaryWriter.Flush();
			binaryWriter.Close();
			binaryWriter = null;
		}
		if (Reader != null) {
			Reader.Close();
			Reader = null;
		}
		if (BaseStream != null) {
			BaseStream.Close();
			BaseStream = null;
		}
	}

	// Flush file handler write buffer
	public virtual void Flush()
	{
		if (binaryWriter != null) {
			binaryWriter.Flush();
		}
	}

	// Try opening/creating/reading a string or binary file
	public static DataFile OpenFile(string path, System.IO.FileAccess access=FileAccess.Read, bool searchMods=true)
	{
		// Opens a binary handle that allows other readers (FileShare.Read). searchMods controls
		// whether the Mod folders are tried.
		return DataFile.OpenFileInternal (path, false, access, searchMods, FileShare.Read);
	}

	public static TextFileHandle OpenTextFile(string path, System.IO.FileAccess access=FileAccess.Read)
	{
		// Always searches the Mods. The result is null when the lookup fails or when
		// OpenFileInternal returns something other than a TextFileHandle.
		return DataFile.OpenFileInternal (path, true, access, true, FileShare.Read) as TextFileHandle;
	}

	public static string GetPersistentPath()
	{
		// The trailing '/' lets ResolvePath concatenate a relative path directly.
		return UnityEngine.Application.persistentDataPath + '/';
	}

	public static string GetUniqueFileName(string path, int maxCount=9999)
	{
		// For example, "Shots/shot.png" tries persistentDataPath + "/Shots/shot001.png", then
		// shot002.png, and so on. D3 pads to at least three digits, so 1000 becomes "1000". If all
		// maxCount names exist, the resolved path without number or extension is returned.
		string extension = string.Empty;
		int dot = path.LastIndexOf (".");
		if (dot >= 0) {
			extension = path.Substring (dot);
			path = path.Substring (0, dot);
		}
		string basePath = DataFile.ResolvePath (path);
		for (int number = 1; number <= maxCount; number++) {
			string candidate = basePath + number.ToString ("D3") + extension;
			// resolve is false because basePath has already been resolved.
			if (!DataFile.FileExists (candidate, false))
				return candidate;
		}
		return basePath;
	}

	/// <summary>
	/// Returns the first existing candidate, or null. Only relative paths get the persistent data
	/// path and Mod candidates.
	/// </summary>
	public static string FindExistingFile(string path)
	{
		// Look in the persistent data path first, then the path itself, then the Mod folders
		bool isMod = IsRelativePath (path);
		if (isMod) {
			string resolved = ResolvePath (path);
			if (FileExists (resolved))
				return resolved;
		}
		if (FileExists (path))
			return path;
		if (isMod) {
			if (ModFolderList != null) {
				WorkshopItem2 mod = ModFolderList.First as WorkshopItem2;
				while (mod != null) {
					string modPath = mod.Path + path;
					if (FileExists (modPath))
						return modPath;
					mod = mod.Next as WorkshopItem2;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// File.Exists returns false instead of throwing, so bad input also yields null here.
	/// </summary>
	public static FileInfo GetExistingFileInfo(string path)
	{
		// This getter only returns objects that exist, so we don't have to check again manually
		if (!System.IO.File.Exists (path))
			return null;
		return new FileInfo (path);
	}

	/// <summary>
	/// Returns a TextFileHandle when text is set, otherwise a DataFile, or null. Lookup order:
	/// persistent data path (relative paths only), the path as given, the Mod folders (relative
	/// paths with searchMods), then a Resources TextAsset when not on another thread.
	/// </summary>
	public static DataFile OpenFileInternal(string path, bool text, System.IO.FileAccess access, bool searchMods=true, System.IO.FileShare share=FileShare.Read)
	{
		DataFile.FileOpened = false;
		bool isMod = IsRelativePath (path);
		CurrentFile = isMod ? DataFile.GetExistingFileInfo(ResolvePath(path)) : null;
		if (CurrentFile == null || !CurrentFile.Exists) {
			CurrentFile = DataFile.GetExistingFileInfo (path);
			if (CurrentFile == null || !CurrentFile.Exists) {
				if (isMod && searchMods && ModFolderList != null) {
					WorkshopItem2 mod = ModFolderList.First as WorkshopItem2;
					while (mod != null) {
						CurrentFile = DataFile.GetExistingFileInfo (mod.Path + path);
						if (CurrentFile != null && CurrentFile.Exists)
							break;
						mod = mod.Next as WorkshopItem2;
					}
				}
			}
		}
		if (CurrentFile != null && CurrentFile.Exists) {
			DataFile file = null;
			FileStream stream;
			// CurrentPath is the full path of the disk file. LoadTextAsset sets it to null on the
			// Resources route.
			DataFile.CurrentPath = CurrentFile.FullName;
			try {
				// Shared access so multiple processes don't generate a sharing violation when accessing the same file
				stream = CurrentFile.Open (System.IO.FileMode.Open, access, share);
				if (text) {
					TextFileHandle handle = new TextFileHandle ();
					if (access == System.IO.FileAccess.ReadWrite || access == System.IO.FileAccess.Read) {
						handle.Reader2 = new StreamReader (stream);
					}
					if (access == System.IO.FileAccess.ReadWrite || access == System.IO.FileAccess.Write) {
						handle.Writer = new StreamWriter (stream);
					}
					file = handle;
				} else {
					file = new DataFile ();
					if (access == System.IO.FileAccess.ReadWrite || access == System.IO.FileAccess.Read) {
						file.Reader = new BinaryReader (stream);
					}
					if (access == System.IO.FileAccess.ReadWrite || access == System.IO.FileAccess.Write) {
						file.binaryWriter = new BinaryWriter (stream);
					}
				}
				file.BaseStream = stream;
			} catch (System.IO.IOException ioException) {
				UnityEngine.Debug.Log (ioException);
				file = null;
			} catch (System.Exception exception) {
				UnityEngine.Debug.Log (exception);
				file = null;
			}
			DataFile.FileOpened = true;
			DataFile.CurrentFileTime = CurrentFile.LastWriteTime;
			if (file != null)
				file.fileTime = DataFile.CurrentFileTime;
			return file;
		} else if (!CGameSys.m_OnAnotherThread) {
			// Try load from resource with file name; cut off file extension
			UnityEngine.TextAsset asset = DataFile.LoadTextAsset (path, text);
			if (asset != null) {
				DataFile file = text ? new TextFileHandle () : new DataFile();
				if (text) {
					file.contentLength = asset.text.Length;
					(file as TextFileHandle).Reader2 = new System.IO.StringReader (asset.text);
				} else {
					file.contentLength = asset.bytes.Length;
					// No BaseStream is set, so reads go through Reader and GetLength reports
					// contentLength.
					file.Reader = new BinaryReader (new MemoryStream (asset.bytes));
				}
				return file;
			}
		}
		return null;
	}

	public static UnityEngine.TextAsset LoadTextAsset(string path, bool text)
	{
		// Resources names carry no extension. A trailing ".txt", in any case, is cut, so
		// "Data/units.txt" loads "Data/units". Other extensions are kept.
		DataFile.CurrentPath = null;
		if (path.EndsWith (".txt", StringComparison.OrdinalIgnoreCase))
			path = path.Substring (0, path.Length - 4);
		return UnityEngine.Resources.Load (path, typeof(UnityEngine.TextAsset)) as UnityEngine.TextAsset;
	}

	public static string SanitizeFileName(string name)
	{
		// The invalid characters come from the running platform, so the result can differ between
		// operating systems.
		return Helpers.SafeFileName (name, System.IO.Path.GetInvalidFileNameChars ());
	}

	/// <summary>
	/// Backslashes become '/'. With relative set, the folder prefix and its separator are cut. For
	/// example, folder ".../Mods/A/UI" and file ".../Mods/A/UI/x.png" give "x.png". Any exception
	/// yields the shared empty NoFiles array, never null.
	/// </summary>
	public static string[] GetFilesInFolder(string folder, string pattern="*.*", bool resolve=true, bool recursive=false, bool relative=false)
	{
		try {
			folder = DataFile.ResolvePath (folder, resolve);
			string[] files = System.IO.Directory.GetFiles (folder, pattern, recursive ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
			for (int index = 0; index < files.Length; index++) {
				files [index] = files [index].Replace ('\\', '/');
			}
			if (relative) {
				// The +1 removes the separator when the folder has no trailing '/'.
				int prefixLength = (Helpers.CharAt (folder, folder.Length - 1) != '/') ? folder.Length + 1 : folder.Length;
				for (int index = 0; index < files.Length; index++) {
					files [index] = files [index].Substring (prefixLength);
				}
			}
			return files;
		} catch (System.Exception) {
		};
		return DataFile.NoFiles;
	}

	/// <summary>
	/// One shared zero-length array returned on every failure.
	/// </summary>
	private static readonly string[] NoFiles = new string[0];

	/// <summary>
	/// Merges extra, the files in folder and each Mod's files in folder into one array. extra comes
	/// first, then the unmarked base files, then each Mod's unmarked files in list order. Base
	/// names are dropped when they are in extra. Mod names are dropped when they are in extra or in
	/// an earlier Mod.
	/// </summary>
	public static string[] SearchFiles(string folder, string pattern="*.*", bool searchMods=true, bool recursive=false, string[] extra=null)
	{
		// Absolute paths are never looked up in Mods
		if (Helpers.CharAt (folder, 0) == '/' || Helpers.CharAt (folder, 1) == ':')
			searchMods = false;

		bool foundInMods = false;
		// When Mods are searched, names come back relative to the folder so that equal names from
		// different Mods compare equal.
		bool relative = searchMods;
		if (searchMods) {
			// The Tags, Categories and Enabled fields of each Mod are used as scratch storage for
			// this call and are cleared at the end.
			WorkshopItem2 mod = ModFolderList.First as WorkshopItem2;
			while (mod != null) {
				mod.Tags = DataFile.GetFilesInFolder (mod.Path + folder, pattern, searchMods, recursive, relative);
				if (mod.Tags != null && mod.Tags.Length > 0) {
					mod.Categories = Helpers.SortedCopy (mod.Tags);
					mod.Enabled = new bool[mod.Tags.Length];
					foundInMods = true;
				}
				mod = mod.Next as WorkshopItem2;
			}
		}
		string[] files = DataFile.GetFilesInFolder (folder, pattern, searchMods, recursive, relative);
		// With no extras and nothing found in any Mod, the base listing is returned unchanged.
		if (extra == null && !foundInMods)
			return files;
		string[] sortedFiles = (files != null) ? Helpers.SortedCopy (files) : null;
		bool[] skipped = (files != null) ? new bool[files.Length] : null;
		extra = Helpers.SortedCopy (extra);
		int duplicates = 0;
		int total = (extra != null) ? extra.Length : 0;
		if (sortedFiles != null && sortedFiles.Length > 0) {
			duplicates += DataFile.MarkDuplicates (sortedFiles, extra, skipped);
			total += sortedFiles.Length;
		}
		if (searchMods) {
			for (WorkshopItem2 mod = ModFolderList.First as WorkshopItem2; mod != null; mod = mod.Next as WorkshopItem2) {
				if (mod.Categories != null) {
					duplicates += DataFile.MarkDuplicates (mod.Categories, extra, mod.Enabled);
					total += mod.Categories.Length;
					WorkshopItem2 other = ModFolderList.First as WorkshopItem2;
					while (other != mod) {
						duplicates += DataFile.MarkDuplicates (mod.Categories, other.Categories, mod.Enabled);
						other = other.Next as WorkshopItem2;
					}
				}
			}
		}
		// The size is the sum of all listings minus every name marked as a duplicate. The Assert
		// below checks that the copy filled exactly this many slots.
		string[] result = new string[total - duplicates];
		int position = (extra != null) ? extra.Length : 0;
		if (extra != null) {
			ArrayFactory.bxm (result, extra, 0);
		}
		if (files != null && files.Length > 0)
			position = DataFile.CopyUnmarked (result, position, files, skipped);
		if (searchMods) {
			WorkshopItem2 mod = ModFolderList.First as WorkshopItem2;
			while (mod != null) {
				if (mod.Tags != null)
					position = DataFile.CopyUnmarked (result, position, mod.Tags, mod.Enabled);
				mod = mod.Next as WorkshopItem2;
			}
		}
		Assert.Check (position == result.Length, string.Empty);
		if (searchMods) {
			WorkshopItem2 mod = ModFolderList.First as WorkshopItem2;
			while (mod != null) {
				// Clears the scratch fields so the next call, and other users of these fields,
				// start empty.
				mod.Tags = mod.Categories = null;
				mod.Enabled = null;
				mod = mod.Next as WorkshopItem2;
			}
		}
		return result;
	}

	/// <summary>
	/// Counts only names that were not already marked and that equal (ordinal, case-sensitive) any
	/// entry of existing. A name is never counted twice across calls. For example, names ["a","b"]
	/// and existing ["b"] mark index 1 and return 1. A null existing returns 0.
	/// </summary>
	private static int MarkDuplicates(string[] names, string[] existing, bool[] marked)
	{
		if (existing == null)
			return 0;
		int count = 0;
		for (int index = 0; index < names.Length; index++) {
			if (marked [index])
				continue;
			for (int other = 0; other < existing.Length; other++) {
				if (names [index].Equals (existing [other])) {
					marked [index] = true;
					count++;
					break;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Returns the next free index in target, which callers chain into the following copy.
	/// </summary>
	private static int CopyUnmarked(string[] target, int position, string[] source, bool[] marked)
	{
		for (int index = 0; index < source.Length; index++) {
			if (!marked [index])
				target [position++] = source [index];
		}
		return position;
	}

	/// <summary>
	/// Lists the top level only. Unlike GetFilesInFolder, this returns null on failure, which
	/// LoadModConfiguration checks for.
	/// </summary>
	public static string[] GetSubDirectories(string folder, string pattern="*.*", bool resolve=true)
	{
		try {
			folder = DataFile.ResolvePath (folder, resolve);
			string[] directories = System.IO.Directory.GetDirectories (folder, pattern);
			for (int index = 0; index < directories.Length; index++) {
				directories [index] = directories [index].Replace ('\\', '/');
			}
			return directories;
		} catch (System.Exception) {
		};
		return null;
	}

	public static System.IO.DirectoryInfo CreateFolder(string folder)
	{
		// Directory.CreateDirectory also creates missing parent folders and does nothing when the
		// folder exists.
		return System.IO.Directory.CreateDirectory (folder);
	}

	// Try opening/creating a string or binary file for writing: access limited to write only!
	public static DataFile OpenForWrite(string path)
	{
		// The path is used as given. Unlike OpenTextForWrite, it is not resolved.
		return DataFile.OpenWriteStream (path, false);
	}

	public static TextFileHandle OpenTextForWrite(string path, bool resolve=true)
	{
		path = DataFile.ResolvePath (path, resolve);
		return DataFile.OpenWriteStream (path, true) as TextFileHandle;
	}

	/// <summary>
	/// FileMode.Create truncates an existing file. A memorySize above 0 uses a MemoryStream of that
	/// initial capacity and ignores the path. A bufferSize of 0 or more sets the FileStream buffer.
	/// No reader is attached even for ReadWrite access. Failures are logged as warnings and return
	/// null.
	/// </summary>
	public static DataFile OpenWriteStream(string path, bool text, System.IO.FileAccess access=FileAccess.Write, int memorySize=0, int bufferSize=-1)
	{
		// Create file/Open file for writing (override mode)
		DataFile file = null;
		try {
			System.IO.Stream stream;
			if (memorySize > 0) {
				stream = new MemoryStream (memorySize);
			} else if (bufferSize >= 0) {
				stream = new System.IO.FileStream (path, System.IO.FileMode.Create, access, FileShare.Read, bufferSize);
			} else {
				stream = new System.IO.FileStream (path, System.IO.FileMode.Create, access, FileShare.Read);
			}
			if (text) {
				TextFileHandle handle = new TextFileHandle ();
				// StreamWriter with Encoding.UTF8 writes a byte order mark at the start.
				handle.Writer = new StreamWriter (stream, System.Text.Encoding.UTF8);
				file = handle;
			} else {
				file = new DataFile ();
				file.binaryWriter = new BinaryWriter(stream);
			}
			file.BaseStream = stream;
		} catch (System.IO.IOException ioException) {
			UnityEngine.Debug.LogWarning (ioException);
			file = null;
		} catch (System.Exception exception) {
			UnityEngine.Debug.LogWarning (exception);
			file = null;
		}
		return file;
	}

	public static void CompressFile(string path, bool resolve = true)
	{
		// Writes path + ".gz" next to the source. Disposing the GZipStream in WriteCompressed
		// closes the target's stream.
		path = DataFile.ResolvePath (path, resolve);
		DataFile target = DataFile.OpenForWrite (path + ".gz");
		DataFile.WriteCompressed (path, target, false);
	}

	/// <summary>
	/// The gzip data goes to a MemoryStream with sizeKB KB initial capacity, for example 1024 gives
	/// 1,048,576 bytes, and the stream grows if needed. targetName is not used by the memory
	/// stream.
	/// </summary>
	public static byte[] CompressToBytes(string path, bool resolve = true, int sizeKB = 1024)
	{
		// Compress file into memory
		path = DataFile.ResolvePath (path, resolve);
		DataFile target;
		string targetName = path + ".gz";
		bool text = false;
		int memorySize = 1024 * sizeKB;
		target = DataFile.OpenWriteStream (targetName, text, FileAccess.Write, memorySize);
		DataFile.WriteCompressed (path, target, false);
		// MemoryStream.ToArray still works after WriteCompressed has closed the stream, so the
		// bytes can be read here.
		byte[] bytes = (target.BaseStream as MemoryStream).ToArray ();
		target.Close ();
		return bytes;
	}

	// Gzip compress file into the stream of the given file handler
	public static void WriteCompressed(string path, DataFile target, bool resolve=true)
	{
		// The source is opened with FileShare.ReadWrite so that a file another writer still holds
		// open can be read.
		path = DataFile.ResolvePath (path, resolve);
		System.IO.FileStream source;
		source = System.IO.File.Open (path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
		using (GZipStream gzip = new GZipStream (target.BaseStream, CompressionMode.Compress)) {
			StreamExtensions.CopyStreamLimited (source, gzip, -1);
			// Sizes are rounded to the nearest KB. For example, 1536 bytes gives (1536 + 512) /
			// 1024 = 2.
			UnityEngine.Debug.LogFormat ("Compressed {0} from {1}KB to {2}KB", path, (source.Length + 512L) / 1024L, (target.GetLength () + 512L) / 1024L);
		}
		source.Close ();
	}

	public static byte[] CompressBytes(byte[] data)
	{
		using (MemoryStream memory = new MemoryStream ()) {
			using (GZipStream gzip = new GZipStream (memory, CompressionMode.Compress)) {
				gzip.Write (data, 0, data.Length);
				// Closing the GZipStream writes the gzip trailer into memory before ToArray copies
				// it.
				gzip.Close ();
				return memory.ToArray ();
			}
		}
	}

	/// <summary>
	/// For example, "Save/a.sav" becomes persistentDataPath + "/Save/a.sav". Absolute paths, and
	/// any path when resolve is false, are returned unchanged.
	/// </summary>
	public static string ResolvePath(string path, bool resolve = true)
	{
		if (resolve && IsRelativePath(path))
			return DataFile.GetPersistentPath () + path;
		return path;
	}

	public static bool FileExists(string path, bool resolve=true)
	{
		return System.IO.File.Exists (ResolvePath (path, resolve));
	}

	public static void DeleteFile(string path)
	{
		try {
			System.IO.File.Delete (path);
		} catch (System.Exception exception) {
			Debug.LogWarningFormat ("Info: Couldn't delete file '{0}' => {1}", new object[] { path, exception });
		}
	}

	public static void DeleteDirectory(string path, bool recursive)
	{
		try {
			System.IO.Directory.Delete (path, recursive);
		} catch (System.Exception exception) {
			Debug.LogWarningFormat ("Info: Couldn't delete directory '{0}' => {1}", new object[] { path, exception });
		}
	}

	public static System.DateTime GetFileWriteTime(string path)
	{
		// A missing file returns a DateTime of zero ticks, i.e. DateTime.MinValue.
		FileInfo info = new FileInfo (ResolvePath (path));
		if (!info.Exists)
			return new System.DateTime (0L);
		return info.LastWriteTime;
	}

	public static string GetFileWriteTimeText(string path)
	{
		// A missing file returns null. The text uses the current culture's format.
		FileInfo info = new FileInfo (ResolvePath (path));
		if (!info.Exists)
			return null;
		return info.LastWriteTime.ToString ();
	}

	public static string NormalizeSlashes(string path)
	{
		path = path.Replace ('\\', '/');
		return path;
	}

	/// <summary>
	/// For example, "x.png" gives ".png", while "a/b.c/d" gives "" because the last '/' follows the
	/// last dot.
	/// </summary>
	public static string GetExtension(string path)
	{
		// Get file extension including '.'
		int dot = path.LastIndexOf (".");
		if (dot == -1)
			return string.Empty;
		path = DataFile.NormalizeSlashes (path);	
		int slash = path.LastIndexOf ("/");
		if (slash > dot)
			return string.Empty;
		return path.Substring (dot);
	}

	/// <summary>
	/// For example, ("a/b.txt", ".bak") gives "a/b.bak", ("a/b", ".bak") gives "a/b.bak", an
	/// existing ".bak" is kept, and ("x.png", "") gives "x".
	/// </summary>
	public static string EnsureExtension(string path, string extension)
	{
		// Set file extension with '.'
		path = DataFile.NormalizeSlashes (path);
		int index = path.LastIndexOf (extension);
		if (index >= 0 && extension.Length > 0 && index == path.Length - extension.Length)
			return path;
		index = path.LastIndexOf (".");
		if (index == -1)
			return path + extension;
		int slash = path.LastIndexOf ("/");
		if (slash > index)
			return path + extension;
		return path.Substring (0, index) + extension;
	}

	/// <summary>
	/// Keeps everything up to and including the last '/'. Without a slash, fileName is appended to
	/// path.
	/// </summary>
	public static string ReplaceFileName(string path, string fileName)
	{
		path = DataFile.NormalizeSlashes (path);
		int slash = path.LastIndexOf ("/");
		if (slash == -1)
			return path + fileName;
		return path.Substring (0, slash + 1) + fileName;
	}

	/// <summary>
	/// A trailing slash is kept with the last segment. For example, "a/b/" gives "b/", "a/b.txt"
	/// gives "b.txt", and "/" gives "".
	/// </summary>
	public static string GetFileName(string path)
	{
		path = DataFile.NormalizeSlashes (path);
		int slash = path.LastIndexOf ("/");
		if (slash == -1)
			return path;
		if (slash == path.Length - 1 && slash > 0)
			slash = path.LastIndexOf ("/", slash - 1);
		return path.Substring (slash + 1);
	}

	/// <summary>
	/// An existing target is moved to a ".ToDelete" name and deleted first. Failures are logged,
	/// not thrown. A missing source does nothing.
	/// </summary>
	public static void RenameFile(string source, string target)
	{
		if (source == target)
			return;
		if (System.IO.File.Exists (source)) {
			if (System.IO.File.Exists (target)) {
				// Get rid of the 'Path already exists': move the existing target to a temp name first and delete it
				string tempName = target + ".ToDelete";
				try {
					System.IO.File.Move (target, tempName);
					System.IO.File.Delete (tempName);
				} catch (System.Exception exception) {
					Debug.LogWarningFormat ("Couldn't rename {0} to {1} ; Error = '{2}'", new object[] { target, tempName, exception });
				}
			}
			try {
				System.IO.File.Move (source, target);
			} catch (System.Exception exception) {
				Debug.LogWarningFormat ("Couldn't rename {0} to {1} ; Error = '{2}'", new object[] { source, target, exception });
			}
		}
	}

	/// <summary>
	/// For example, "save.dat" under the persistent data path is renamed to "save.bak", replacing
	/// any older backup.
	/// </summary>
	public static void BackupFile(string path)
	{
		// Rename to backup name
		path = DataFile.ResolvePath (path);
		DataFile.RenameFile (path, DataFile.EnsureExtension (path, ".bak"));
	}

	/// <summary>
	/// Without a BaseStream, exactly count bytes are read through Reader, and BinaryReader.ReadByte
	/// throws at the end of the data. With a stream, one Stream.Read call returns how many bytes it
	/// actually read.
	/// </summary>
	public int ReadBytesInto(byte[] buffer, int count)
	{
		if (BaseStream == null) {
			for (int index = 0; index < count; index++) {
				buffer [index] = Reader.ReadByte ();
			}
			return count;
		}
		Assert.Check (BaseStream.CanRead, "Trying to read from unreadable file!");
		if (count == 0) {
			return 0;
		}
		return BaseStream.Read (buffer, 0, count);
	}

	public void WriteBlock(byte[] data)
	{
		// Writes a 4-byte length followed by the raw bytes. ReadBlock reads the same layout back.
		WriteInt (data.Length);
		BaseStream.Write (data, 0, data.Length);
	}

	public void WriteBytes(byte[] data, int count)
	{
		Assert.Check (BaseStream.CanWrite, "Trying to write to unwriteable file!");
		BaseStream.Write (data, 0, count);
	}

	public byte[] ReadBlock()
	{
		int size = ReadInt();
		return ReadByteArray (size);
	}

	public byte[] ReadByteArray(int count)
	{
		// On the Reader route, BinaryReader.ReadBytes returns a shorter array at the end of the
		// data.
		if (BaseStream == null) {
			return Reader.ReadBytes (count);
		}
		Assert.Check (BaseStream.CanRead, "Trying to read from unreadable file!");
		byte[] bytes = new byte[count];
		if (count != 0) {
			BaseStream.Read (bytes, 0, count);
		}
		return bytes;
	}

	/// <summary>
	/// Needs a BaseStream, so it applies only to disk-backed or memory-backed handles.
	/// </summary>
	public long Seek(long offset, System.IO.SeekOrigin origin=SeekOrigin.Begin)
	{
		return BaseStream.Seek (offset, origin);
	}

	public long GetPosition()
	{
		return BaseStream.Position;
	}

	/// <summary>
	/// Also nulls the caller's variable, so a later Close through the same reference does nothing.
	/// </summary>
	public static void Close(ref DataFile file)
	{
		if (file != null) {
			file.Close ();
		}
		file = null;
	}

	public static void Close(ref TextFileHandle file)
	{
		if (file != null) {
			file.Close();
		}
		file = null;
	}
	
	public long GetLength()
	{
		if (BaseStream != null) {
			return BaseStream.Length;
		}
		return contentLength;
	}

	/// <summary>
	/// Returns 0 when the handle has neither a stream nor a reader, e.g. after Close.
	/// </summary>
	public long GetCurrentPosition()
	{
		if (BaseStream != null) {
			return BaseStream.Position;
		}
		if (Reader != null) {
			return Reader.BaseStream.Position;
		}
		return 0L;
	}

	public void SetPosition(long position)
	{
		if (BaseStream != null) {
			BaseStream.Position = position;
		} else if (Reader != null) {
			Reader.BaseStream.Seek (position, SeekOrigin.Begin);
		}
	}

	public static DateTime GetLastWriteTime(string path)
	{
		return System.IO.File.GetLastWriteTime (path);
	}

	public DateTime GetLastWriteTimeCached()
	{
		return fileTime;
	}

	public static bool IsEncrypted = false;		// Set by ReadTextFile()
	private byte[] headerBuffer;
	private const int EncryptedHeaderOffset = 4;

	/// <summary>
	/// Reads 7 bytes from the current position into the reused buffer and compares them ordinally
	/// with a fixed 7-character marker. The position stays after the header, which is where
	/// DecryptBlock starts reading.
	/// </summary>
	public bool CheckEncryptedHeader()
	{
		if (headerBuffer == null) {
			headerBuffer = new byte[7];
		}
		ReadBytesInto (this.headerBuffer, this.headerBuffer.Length);
		return string.CompareOrdinal ("TooDCex", System.Text.Encoding.ASCII.GetString (this.headerBuffer)) == 0;
	}

	public byte[] DecryptBlock()
	{
		// Reads two more header bytes. The first, less 10, must be below 4, and the second is
		// skipped.
		int headerValue = this.ReadByte () - 10;
		Assert.Check (headerValue < 4, string.Empty);
		this.ReadByte ();
		ulong key = CGameSys.m_KeyCrypt ^ 4864669501481883154uL;
		// Reads the rest of the file into a buffer with 7 spare bytes, so the last partial block
		// still fits in whole 8-byte blocks. For example, 20 remaining bytes give a 27-byte buffer
		// and 3 blocks.
		int size = (int)(this.GetLength () - this.GetCurrentPosition ());
		byte[] data = new byte[size + 7];
		this.ReadBytesInto (data, size);
		int offset = 0;
		int blocks = data.Length / 8;
		for (int block = 0; block < blocks; block++) {
			// The sum is taken from the block's bytes before they are XORed. Because + binds
			// tighter than ^, bytes 0–3 give the low part and bytes 4–7 are shifted 8 bits left.
			int checksum = ((int)data [offset] + (int)data [offset + 1] + (int)data [offset + 2] ^ (int)data [offset + 3]) + (((int)data [offset + 4] + (int)data [offset + 5] + (int)data [offset + 6] ^ (int)data [offset + 7]) << 8);
			for (int j = 0; j < 8; j++) {
				// Byte j of the block is XORed with byte j of the 64-bit key.
				byte mask = (byte)(key >> j * 8);
				data [offset + j] ^= mask;
			}
			// The key advances by the block sum plus block × 77, so each block depends on the
			// bytes that came before it.
			key += (ulong)((long)(checksum + block * 77));
			offset += 8;
		}
		// Drops the first 4 decoded bytes and the 7 spare bytes. With 20 remaining bytes the
		// result is 27 − 11 = 16 bytes.
		Array.Copy (data, 4, data, 0, data.Length - 4);
		Array.Resize<byte> (ref data, data.Length - 11);
		return data;
	}

	/// <summary>
	/// Opens the file as binary, searching the Mods, and checks its header. A plain file is closed
	/// and read again as text, with "" instead of null if that second read finds nothing. An
	/// encrypted file is decoded as UTF-8, and the result is null in trial mode.
	/// </summary>
	public static string ReadTextFile(string path, bool checkTrial=false)
	{
		DataFile file = DataFile.OpenFile (path);
		// Reset before the open, so a missing file leaves IsEncrypted false.
		DataFile.IsEncrypted = false;
		if (file == null) {
			return null;
		}
		DataFile.IsEncrypted = file.CheckEncryptedHeader ();
		string text;
		if (!DataFile.IsEncrypted) {
			file.Close ();
			file = null;
			return DataFile.ReadAllText(path, true);
		} else {
			if (CGameSys.m_Trial) {
				file.Close ();
				return null;
			}
			text = System.Text.Encoding.UTF8.GetString (file.DecryptBlock ());
			// With checkTrial set, text that fails Helpers.EndsWithExact against m_TrialCheckCode yields
			// null.
			if (checkTrial && !Helpers.EndsWithExact (text, CGameSys.m_TrialCheckCode)) {
				file.Close ();
				return null;
			}
		}
		return text;
	}

	/// <summary>
	/// The Read methods read straight from Reader in BinaryReader's little-endian layout and throw
	/// EndOfStreamException at the end. They need a handle opened with read access.
	/// </summary>
	public virtual double ReadDouble()
	{
		return Reader.ReadDouble ();
	}

	public virtual float ReadFloat()
	{
		return Reader.ReadSingle ();
	}

	public virtual short ReadShort()
	{
		return Reader.ReadInt16 ();
	}

	public virtual ushort ReadUShort()
	{
		return Reader.ReadUInt16 ();
	}

	public virtual int ReadInt()
	{
		return Reader.ReadInt32 ();
	}

	public virtual uint ReadUInt()
	{
		return Reader.ReadUInt32 ();
	}

	public virtual bool ReadBool()
	{
		return Reader.ReadBoolean ();
	}

	public virtual long ReadLong()
	{
		return Reader.ReadInt64 ();
	}

	public virtual ulong ReadULong()
	{
		return Reader.ReadUInt64 ();
	}

	public virtual byte ReadByte()
	{
		return Reader.ReadByte ();
	}

	public virtual sbyte ReadSByte()
	{
		return Reader.ReadSByte ();
	}

	public virtual string ReadString()
	{
		return Reader.ReadString ();
	}

	/// <summary>
	/// Consumes nothing. It pairs with WriteEmptyString, which writes nothing, so both sides of a
	/// format stay in step.
	/// </summary>
	public virtual string ReadEmptyString()
	{
		return string.Empty;
	}

	public byte[] ReadRemainingBytes()
	{
		// Asks for the whole length. BinaryReader.ReadBytes stops at the end of the data, so a
		// fresh handle yields the entire file and a moved one yields what remains.
		return Reader.ReadBytes ((int)this.GetLength ());
	}

	public virtual Vector3 ReadVector3()
	{
		// Three floats in x, y, z order (12 bytes), matching WriteVector3.
		return new Vector3 {
			x = this.ReadFloat (),
			y = this.ReadFloat (),
			z = this.ReadFloat ()
		};
	}

	public virtual Quaternion ReadQuaternion()
	{
		// Four floats in w, x, y, z order (16 bytes), which must match WriteQuaternion.
		return new Quaternion {
			w = this.ReadFloat (),
			x = this.ReadFloat (),
			y = this.ReadFloat (),
			z = this.ReadFloat ()
		};
	}

	/// <summary>
	/// The Write methods require binaryWriter, which exists only for Write or ReadWrite handles.
	/// </summary>
	public virtual void WriteDouble(double value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteFloat(float value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteShort(short value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteUShort(ushort value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteInt(int value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteUInt(uint value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteBool(bool value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteLong(long value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteULong(ulong value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteByte(byte value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteSByte(sbyte value)
	{
		binaryWriter.Write (value);
	}

	public virtual void WriteChar(char value)
	{
		// BinaryWriter encodes a char with its encoding, UTF-8 by default, so it takes one to
		// three bytes.
		binaryWriter.Write (value);
	}

	public virtual void WriteString(string value)
	{
		// BinaryWriter writes a 7-bit encoded length prefix followed by UTF-8 bytes, which
		// ReadString reads back.
		binaryWriter.Write (value);
	}

	public virtual void WriteEmptyString(string value)
	{
	}

	public virtual void WriteVector3(Vector3 value)
	{
		WriteFloat (value.x);
		WriteFloat (value.y);
		WriteFloat (value.z);
	}

	public virtual void WriteQuaternion(Quaternion value)
	{
		WriteFloat (value.w);
		WriteFloat (value.x);
		WriteFloat (value.y);
		WriteFloat (value.z);
	}

	public Scalar[] ReadIds(int count)
	{
		// No count is stored in the data. The caller must pass the number of values that were
		// written with WriteIds.
		Scalar[] ids = new Scalar[count];
		for (int index = 0; index < count; index++) {
			ids [index] = (Scalar)this.Reader.ReadInt64 ();
		}
		return ids;
	}

	public void WriteIds(Scalar[] ids)
	{
		int count = ids.Length;
		for (int index = 0; index < count; index++) {
			this.binaryWriter.Write (ids [index].ty);
		}
	}

	public int[] ReadIntArrayInto(int[] values)
	{
		// Fills the array given, reading as many values as its length.
		int count = values.Length;
		for (int index = 0; index < count; index++) {
			values [index] = this.Reader.ReadInt32 ();
		}
		return values;
	}

	public int[] ReadIntArray(int count)
	{
		return this.ReadIntArrayInto (new int[count]);
	}

	public void WriteIntArray(int[] values)
	{
		// Writes no length prefix. The reader must know the count beforehand.
		int count = values.Length;
		for (int index = 0; index < count; index++) {
			this.binaryWriter.Write (values [index]);
		}
	}

	public int[][] ReadJaggedInts(int[][] values)
	{
		// Reads row by row, taking each row's length from the array passed in.
		int rows = values.Length;
		for (int row = 0; row < rows; row++) {
			int columns = values [row].Length;
			for (int column = 0; column < columns; column++) {
				values [row] [column] = this.Reader.ReadInt32 ();
			}
		}
		return values;
	}

	public int[][] ReadNewJaggedInts(int rows, int columns)
	{
		return this.ReadJaggedInts (ArrayFactory.bwy<int> (rows, columns));
	}

	public void WriteJaggedInts(int[][] values)
	{
		// Writes rows in order with no sizes, so the reader has to supply the same row and column
		// lengths.
		int rows = values.Length;
		for (int row = 0; row < rows; row++) {
			int columns = values [row].Length;
			for (int column = 0; column < columns; column++) {
				this.binaryWriter.Write (values [row] [column]);
			}
		}
	}

	public int ReadChunkStub(ushort id, int size, byte[] buffer)
	{
		return 0;
	}

	/// <summary>
	/// Reads a 2-byte id, a 4-byte size and a 1-byte flags value. An id of 0 stops after 2 bytes
	/// and returns false. Any exception, such as reaching the end of the data, also returns false
	/// with all outputs set to 0.
	/// </summary>
	public bool TryReadHeader(out ushort id, out int size, out int flags)
	{
		ushort readId;
		int readSize;
		int readFlags;
		try {
			readId = this.ReadUShort ();
			if (readId == 0) {
				readSize = 0;
				readFlags = 0;
				id = readId;
				size = readSize;
				flags = readFlags;
				return false;
			}
			readSize = this.ReadInt ();
			readFlags = (int)this.ReadByte ();
		} catch {
			readId = 0;
			readSize = 0;
			readFlags = 0;
			id = readId;
			size = readSize;
			flags = readFlags;
			return false;
		}
		size = readSize;
		flags = readFlags;
		id = readId;
		return true;
	}

	public int ReadChunk(ref ushort id, ref int size, byte[] buffer)
	{
		return ReadChunkLimited (ref id, ref size, buffer, -1);
	}

	public int ReadChunkLimited(ref ushort id, ref int size, byte[] buffer, int limit)
	{
		return 0;
	}

	// Other names the callers use for the members above.
	public static void Delete(string path) { DeleteFile (path); }
	/// <summary>
	/// For example, ChangeExtension("a/b.txt", ".bak") gives "a/b.bak".
	/// </summary>
	public static string ChangeExtension(string path, string extension) { return EnsureExtension (path, extension); }
	public short ReadInt16() { return ReadShort (); }
	public ushort ReadUInt16() { return ReadUShort (); }
	public int ReadInt32() { return ReadInt (); }
	public uint ReadUInt32() { return ReadUInt (); }
	public void WriteInt16(short value) { WriteShort (value); }
	public void WriteUInt16(ushort value) { WriteUShort (value); }
	public void WriteInt32(int value) { WriteInt (value); }
	public void WriteUInt32(uint value) { WriteUInt (value); }

	// Trims the blanks around a name, e.g. a section name read from "[ Shoes ]".
	public static string TrimName(string name)
	{
		return name.Trim ();
	}
}
