using System;
using System.Collections.Generic;
using UnityEngine;

// The job of this class is to parse .ini file.
public partial class IniFile {
  // ============================================================
  // IniSection class, represents an ini file section,
  // which is a list of IniEntries
  // ============================================================
  public class IniSection : ChainNode {
    public string Name; // Section title
    public int EntryCount; // Number of entries
    public IniEntry FirstEntry; // First entry of this section (shortcut), or NULL if no entry.
    public Dictionary<string, IniEntry> Entries = new Dictionary<string, IniEntry>();
    public bool IsNew; // True if created at runtime rather than read from the file.
    public bool IsDeleted; // True if the section is flagged as deleted.
    public IniSection ParentSection; // Same section in the parent ini in case of modding
    public int Position; // Position of the section name in file.
    public int Index; // Index in the section list.

    public override string ToString() {
      return Name;
    } //ToString

    /// <summary>
    /// Looks in this section, then in the parent ini's section of the same name.
    /// </summary>
    public IniEntry GetEntry(string key) {
      return FindEntry(key, false);
    }
    public IniEntry FindEntry(string key, bool ignoreParent) {
      IniEntry entry;
      if (Entries.TryGetValue(key, out entry)) {
        return entry;
      } else if (ParentSection != null && !ignoreParent) {
        return ParentSection.GetEntry(key);
      } else {
        return null;
      }
    } //FindEntry

    // Get a value.
    public string GetString(string key, string defaultValue, bool useDefaultIfEmpty = true) {
      var entry = GetEntry(key);
      return entry == null ? defaultValue : entry.AsString(defaultValue, useDefaultIfEmpty);
    }
    // Get a value, or the default one and false if not found.
    public bool TryGetString(string key, string defaultValue, out string value, bool useDefaultIfEmpty = true) {
      var entry = GetEntry(key);
      if (entry == null) {
        value = defaultValue;
        return false;
      } else {
        value = entry.AsString(defaultValue, useDefaultIfEmpty);
        return true;
      }
    } //TryGetString
    public bool GetBool(string key, bool defaultValue = false) {
      // Stored as an int so "0" reads false and any other number reads true.
      return GetInt(key, Helpers.ToInt(defaultValue)) != 0;
    }
    public int GetInt(string key, int defaultValue, bool warn = true) {
      var entry = GetEntry(key);
      return entry == null ? defaultValue : entry.AsInt(warn);
    }
    public float GetFloat(string key, float defaultValue, bool warn = true) {
      return (float)GetDouble(key, defaultValue, warn);
    }
    public double GetDouble(string key, double defaultValue, bool warn = true) {
      var entry = GetEntry(key);
      return entry == null ? defaultValue : entry.AsDouble(warn);
    } //GetDouble

    // Set a value.
    public bool SetString(string key, string value, IniFile ini) {
      Assert.Check(value != null, "Setting a NULL value");
      var entry = FindEntry(key, true);
      if (entry != null) {
        entry.SetValue(value);
        return true;
      } else {
        return ini.SetString(Name, key, value);
      }
    } //SetString
    public bool SetDouble(string key, double value, IniFile ini) {
      var entry = FindEntry(key, true);
      if (entry != null) {
        entry.SetNumber(value);
        return true;
      } else {
        return ini.SetDouble(Name, key, value);
      }
    } //SetDouble
    public bool SetBool(string key, bool value, IniFile ini) {
      return SetDouble(key, value ? 1 : 0, ini);
    } //SetBool

    // Other names the callers use for the members above.
    public bool SetNumber(string key, double value, IniFile ini) { return SetDouble(key, value, ini); }
    public bool SetValue(string key, double value, IniFile ini) { return SetDouble(key, value, ini); }
  } //IniSection

  // ============================================================
  // IniEntry class, represents an .ini file entry.
  // ============================================================
  public partial class IniEntry : ChainNode {
    public string Key; // Entry key as is in file.
    /// <summary>
    /// Value and the numeric cache are kept in step through SetValue and SetNumber, which reset the
    /// parse state.
    /// </summary>
    public string Value; // Entry value as string, or NULL if it holds a number.
    public string RawValue; // Entry value as read from file.
    public string Tag = null;
    public double NumberValue; // Entry value as double. Initialized if needed.
    public IniSection Section; // Section.
    public int KeyStart = -1; // Position in file of key, or -1 if not read from file.
    public int ValueStart; // Position in file of value.
    public ao fw; // Parse state of Value: htm not parsed yet, htn parsed from the string (NumberValue cached), dtj set as a number.
    public enum ao { htm, htn, dtj }
    public string Name { get { return Key; } }

    public override string ToString() {
      return Key;
    } //ToString

    // Clear all data.
    public void Reset() {
      Key = Value = RawValue = Tag = null;
      NumberValue = 0.0;
      Section = null;
      fw = ao.htm;
    }
    // True if the entry holds a numeric value.
    public bool IsParsed() {
      return fw >= ao.dtj;
    }
    // Get numeric value.
    public double AsDouble(bool warn = false) {
      // The parse state records whether NumberValue is already computed, so a string is parsed at
      // most once until SetValue.
      if (fw != ao.htm) {
        // Value has already been computed, so just return it.
        return NumberValue;
      }

      // Value hasn't been computed yet, so parse the string.
      fw = ao.htn;
      if (MathUtil.TryParseDouble(Value, out NumberValue)) {
        return NumberValue;
      } //if

      if (warn) {
        Debug.LogWarningFormat("'{0}' isn't a number for /{1}/{2} in CEntry.GetValue()\n", Value, Section != null ? Section.Name : "<NoSection>", Key);
      }
      return 0.0;
    } //AsDouble

    public float AsFloat() {
      return (float)AsDouble();
    }
    public int AsInt(bool warn = true) {
      return (int)AsDouble(warn);
    } //AsInt
    public long AsLong(bool warn = true) {
      // Parses with Int64 directly so large integers keep full precision instead of passing
      // through a double.
      if (fw != ao.htm) {
        // Value has already been cached.
        return (long)NumberValue;
      }

      long result;
      if (System.Int64.TryParse(Value, out result)) {
        return result;
      }
      if (warn) {
        Debug.LogWarningFormat("{0} isn't a number for /{1}/{2} in CEntry.GetLong()", Value, Section != null ? Section.Name : "<NoSection>", Key);
      }
      return 0;
    } //AsLong

    // True if entry has a non-zero value.
    public bool AsBool() {
      return AsInt(true) != 0;
    } //AsBool

    // Get string value. If a number was set, format the numeric value.
    // useDefaultIfEmpty: return the default value if the string is empty.
    public string AsString(string defaultValue = "", bool useDefaultIfEmpty = false) {
      // An entry set with SetNumber holds no string, so its number is formatted instead.
      if (fw == ao.dtj) {
        return MathUtil.FormatNumber(NumberValue);
      }
      if (useDefaultIfEmpty && (Value == null || Value.Length == 0)) {
        return defaultValue;
      }
      return Value;
    } //AsString

    public void SetValue(string value) {
      Value = value;
      fw = ao.htm;
    } //SetValue
    public void SetNumber(double value) {
      NumberValue = value;
      Value = null;
      fw = ao.dtj;
    } //SetNumber
    public void SetBoolValue(bool value) {
      SetNumber(value ? 1 : 0);
    } //SetBoolValue

    // Save the entry at the current place in file.
    public void WriteTo(DataFile file) {
      // A null Value means the entry was set as a number.
      if (Value == null) {
        file.WriteString(MathUtil.FormatNumber(NumberValue)); // Write float/int value.
      } else if (Value.IndexOf("//") >= 0) {
        // A literal "//" would be read back as a comment and cut the value, so it is written with
        // look-alike slash characters.
        file.WriteString(Value.Replace("//", "∕∕")); // Write string value with fake alphabet character to avoid comment.
      } else {
        file.WriteString(Value); // Write string value as is.
      }
    } //WriteTo
  } //IniEntry

  public Dictionary<string, IniSection> SectionsByName = new Dictionary<string, IniSection>(); // Sections, indexed by case sensitive name.
  private int newSectionCount; // Number of sections created at runtime, used as their position.
  private int entryCount; // Number of entries created at runtime.
  public bool IsModded; // True if loaded from a Mod.
  public string SelfSectionName = "Self";
  public ModList Sections; // Section list.
  public IniFile Parent = null; // Parent ini in case of modding.
  string fileText = null; // Original full text of this file.
  public int ContentLength = 0; // Its size if it was loaded from a file, or 0.
  public string FilePath; // File name of .ini file.

  // Constructor.
  public IniFile(string path = null, bool warnIfMissing = true) {
    Sections = new ModList();
    newSectionCount = 0;
    entryCount = 0;
    Parent = null;

    if (path != null) {
      Load(path, warnIfMissing); // Load it from file first - we need its name to find mod file.
      if (DataFile.ModFolderList != null) {
        // Look if there's a modded version of this file.
        var variantName = DataFile.GetModVariantName(path);
        var mod = DataFile.ModFolderList.GetLast() as WorkshopItem2;
        while (mod != null) {
          var modPath = mod.Path + variantName;
          if (DataFile.FileExists(modPath, false)) {
            Load(modPath, true, true); // Merge the modded .ini file.
          } //if
          mod = mod.Previous as WorkshopItem2;
        } //while
      } //if
    } //if
  } //IniFile::Constructor

  /// <summary>
  /// Returns the index just after the next newline, or -1 when there is none.
  /// </summary>
  public int FindNextLineStart(int pos) {
    pos = fileText.IndexOf('\n', pos);
    if (pos >= 0) {
      pos++;
    }
    return pos;
  } //FindNextLineStart
  private readonly static char[] SectionNameEnd = new char[]{']', '\n', '\r'};
  /// <summary>
  /// Past the end, returns char 0 and still advances pos, so callers can always back up by one.
  /// </summary>
  public char ReadChar(ref int pos) {
    if (pos >= fileText.Length) {
      pos++;
      return (char)0;
    }

    char c = fileText[pos++];
    if (c == '/' && pos < fileText.Length && fileText[pos] == '*') {
      // C start comment.
      var end = fileText.IndexOf("*/", pos + 1);
      if (end >= 0) {
        pos = end + 2; // ReadChar goes on just after the "*/"
        return ReadChar(ref pos);
      }
    }
    return c;
  } //ReadChar

  public void ParseSections(bool merge) {
    int pos = 0;

    for (;;) { // sections
      if (ReadChar(ref pos) != '[') {
        // pos - 1 undoes ReadChar's advance, so a line whose first character is a newline is not
        // skipped along with the next line.
        pos = FindNextLineStart(pos - 1);
        if (pos < 0) {
          return;
        }
        continue;
      }

      IniSection section;
      var nameEnd = fileText.IndexOfAny(SectionNameEnd, pos);
      if (nameEnd < 0) {
        return;
      }
      var name = fileText.Substring(pos, nameEnd - pos); // section name
      // When merging, a section already loaded is reused so the mod only adds or overrides its
      // entries.
      if (!merge || (section = GetSection(name)) == null) {
        section = new IniSection {
          Name = name
        };
        AddSection(section);
      }
      // Position is the index of the first name character, just after '['; Save relies on this.
      section.Position = pos;
      pos = FindNextLineStart(pos);

      // loop for to find the first character, just skipping whitespace
      for (;;) {
        while (pos >= 0 && pos < fileText.Length) {
          var ch = fileText[pos];
          if (ch == '[') {
            // section end reached
            break;
          } else if (ch == '\n' || ch == '\r' || ch == ' ' || ch == '\t') {
            // skip whitespace
          } else if (ch == '/' && Helpers.CharAt(fileText, pos + 1) == '/') {
            // Skip comment.
          } else {
            //item name.
            int keyStart = pos++;
            while (true) {
              ch = ReadChar(ref pos);
              // A "//" ends the key even with no space before it, as in var=value//comment.
              if (ch == ' ' || ch == '\t' || ch == '=' || ch == '\n' || ch == '\r' || ch == (char)0 || (ch == '/' && Helpers.CharAt(fileText, pos) == '/')) {
                // comment cause end of entry, even without whitespace before like var=value//comment
                break;
              }
            }
            // pos - 1 excludes the terminating character from the key.
            name = fileText.Substring(keyStart, pos - 1 - keyStart);
            IniEntry entry;
            if (!merge || (entry = section.GetEntry(name)) == null) {
              entry = new IniEntry {
                Key = name,
                KeyStart = keyStart
              };
              AddEntry(section, entry, true);
            }

            int next = pos - 1;
            // skip whitespace
            while (ch == ' ' || ch == '\t') {
              ch = ReadChar(ref pos);
            }
            if (ch == '=') {
              // Skip whitespaces after '='
              do {
                ch = ReadChar(ref pos);
              } while (ch == ' ' || ch == '\t');
              // pos - 1 points at the first non-blank character after '='.
              entry.ValueStart = pos - 1;

              // loop for to find end of line
              while (true) {
                if (ch == '\n' || ch == '\r' || ch == (char)0 || (ch == '/' && Helpers.CharAt(fileText, pos) == '/')) {
                  // Backs up so pos points at the terminator and the value excludes it.
                  pos--;
                  break;
                }
                ch = ReadChar(ref pos);
              } // while

              next = FindNextLineStart(pos);
              // remove trailing whitespace
              while (pos > entry.ValueStart && (fileText[pos - 1] == ' ' || fileText[pos - 1] == '\t')) {
                pos--;
              }
              entry.Value = fileText.Substring(entry.ValueStart, pos - entry.ValueStart);
              pos = next;
            } else {
              pos = FindNextLineStart(pos - 1); // pos - 1 is the key's terminator: the next line is kept
              entry.Value = "";
              // we can remove the entry without value
              if (merge) {
                section.Entries.Remove(entry.Key);
              }
            } // else

            // RawValue keeps the text as read; Save uses its length to skip the old value in the
            // file.
            entry.RawValue = entry.Value;
            continue;
          } // else
          pos = FindNextLineStart(pos);
        } // while

        if (pos < 0) {
          return;
        } else {
          // section end reached
          break;
        }
      } // for
    } // for
  } //ParseSections

  // Add a section at the end of the section list.
  public void AddSection(IniSection section) {
    Assert.Check(section != null, "");
    // Resets the link and flags, so a section is linked only with the entries added afterwards.
    section.FirstEntry = null;
    section.EntryCount = 0;
    section.IsNew = false;
    section.IsDeleted = false;
    section.ParentSection = null;
    // Index is the list count before appending, so it is the section's place in the list.
    section.Index = Sections.NodeCount;
    Sections.Add(section);
    IniSection existing;
    // A duplicate name keeps the first section in the lookup; the second is still in the list.
    if (SectionsByName.TryGetValue(section.Name, out existing)) {
      Debug.LogWarningFormat("Section '{0}' appears more than once in '{1}'", section.Name, FilePath);
    } else {
      SectionsByName.Add(section.Name, section);
    }
  } //AddSection

  // Add an entry to the section's entry list.
  // @addFirst: insert it at the front of the list instead of in sorted order.
  public void AddEntry(IniSection section, IniEntry entry, bool addFirst = false) {
    Assert.Check(section != null, "");
    Assert.Check(entry != null, "");
    entry.RawValue = null;
    section.EntryCount++;
    entry.Section = section;
    IniEntry existing;
    // A duplicate key keeps the first entry for lookup but still links the new one into the list.
    if (section.Entries.TryGetValue(entry.Key, out existing)) {
      Debug.LogWarningFormat("Entry '{0}' appears more than once in Section '{1}' of '{2}'", entry.Key, section.Name, FilePath);
    } else {
      section.Entries.Add(entry.Key, entry);
    }
    // Entries read from the file and entries of a deleted section go to the front, skipping the
    // sort.
    if (addFirst || section.IsDeleted) { // Put it first.
      if (section.FirstEntry != null) {
        entry.InsertBefore(section.FirstEntry);
      }

      section.FirstEntry = entry;
    } else { // Sorted
      var current = section.FirstEntry;
      if (current == null) {
        section.FirstEntry = entry;
      } else {
        // Ordinal order, so case matters: "B" sorts before "a".
        while (string.CompareOrdinal(entry.Key, current.Key) > 0) {
          if (current.Next == null) {
            entry.InsertAfter(current);
            return;
          } //if
          current = current.Next as IniEntry;
        } //while
        entry.InsertBefore(current);
        if (current == section.FirstEntry) {
          section.FirstEntry = entry;
        }
      } //else
    } //else
  } //AddEntry

  // Remove section from section list. It should be empty.
  public void RemoveSection(IniSection section) {
    Assert.Check(section != null, "");
    Assert.Check(section.EntryCount == 0, "");
    Sections.Remove(section);
    SectionsByName.Remove(section.Name); // Remove key, then discard Entry.
  } //RemoveSection

  // Remove an entry from its section (slow process).
  public void RemoveEntry(IniEntry entry) {
    Assert.Check(entry != null, "");
    Assert.Check(entry.Section != null, "");
    if (entry.Section != null) {
      if (entry == entry.Section.FirstEntry) {
        // The next entry becomes the first, and its back link is cleared before the entry is
        // unlinked.
        entry.Section.FirstEntry = entry.Next as IniEntry;
        if (entry.Section.FirstEntry != null) {
          entry.Section.FirstEntry.Previous = null;
        }
      }
      entry.Section.Entries.Remove(entry.Key);
      entry.Section.EntryCount--;
      Assert.Check(entry.Section.EntryCount >= 0, "");
    }

    entry.Unlink();
  } //RemoveEntry

  public int GetSectionCount() {
    return Sections != null ? Sections.NodeCount : 0;
  } //GetSectionCount

  // Find a section, looking into the parent ini unless ignoreParent is set.
  // Create it if not found and create is set.
  public IniSection GetSection(string name, bool create = false, bool ignoreParent = false) {
    // With a parent, the parent's section is relinked on each lookup so inherited reads stay
    // current.
    Assert.Check(name != null, "");
    IniSection section;
    if (SectionsByName.TryGetValue(name, out section)) {
      if (Parent != null && !ignoreParent) {
        section.ParentSection = Parent.GetSection(name);
      } else {
        section.ParentSection = null;
      }
      return section;
    }
    if (Parent != null && !ignoreParent) {
      section = Parent.GetSection(name);
      if (section != null) {
        // The parent's own section is returned, not a copy; changing it changes the parent.
        return section;
      }
    }
    if (create) {
      section = new IniSection {
        Position = (newSectionCount += 1),
        Name = name
      };
      AddSection(section);
      section.IsNew = true;
      return section;
    }
    return null;
  } //GetSection

  public IniEntry GetEntry(string sectionName, string key, bool ignoreParent = false) {
    if (sectionName == null || key == null) {
      return null;
    }
    IniSection section = GetSection(sectionName, false, ignoreParent);
    if (section == null) {
      return null;
    }
    return section.GetEntry(key);
  } //GetEntry

  // Remove all sections and entries.
  public void Clear() {
    fileText = null;
    Sections = new ModList();
    SectionsByName.Clear();

    if (Parent != null) {
      Parent = null;
    }
  } //Clear

  // Get first section.
  public IniSection GetFirstSection() {
    return Sections.First as IniSection;
  }
  // Get last section
  public IniSection GetLastSection() {
    return Sections.GetLast() as IniSection;
  }

  private bool HasContent() {
    return ContentLength > 0;
  }

  // Open a file.
  // Find whole text and analyze it.
  public bool Load(string path, bool warnIfMissing = true, bool merge = false) {
    Assert.Check(path != null, "");
    if (!merge) {
      FilePath = path;
      Clear();
    } else {
      IsModded = true;
    }
    fileText = DataFile.ReadAllText(path, false);
    if (fileText == null) {
      if (warnIfMissing) {
        Debug.LogWarningFormat("Can't find Ini '{0}'", path);
      }
      ContentLength = 0;
      return false;
    } else {
      // ContentLength becomes the length of the last file loaded, so after a merge it refers to
      // the mod text.
      ContentLength = fileText.Length;
      ParseSections(merge);
      return true;
    } //if
  } //Load

  /// <summary>
  /// Rewrites the original text, replacing only values and deleted sections, so comments and layout
  /// survive. New sections go after the file text.
  /// </summary>
  public bool Save(string path = null) {
    if (path == null) {
      path = FilePath;
    } //if
    // A merged ini holds values from several files, so writing it back to one path is refused.
    if (IsModded) {
      Assert.Check(false, "Trying to save a Modded .ini => " + path);
      return false;
    } //if

    path = DataFile.IsRelativePath(path) ? DataFile.GetPersistentPath() + path : path;
    string tempName = path;
    // Writes to a "-new" file and renames it over the target last, so a failed write leaves the
    // old file in place.
    tempName += "-new";
    DataFile file = DataFile.OpenTextForWrite(tempName, false);
    if (file == null) {
      Debug.LogWarning("Warning: can't create '" + tempName + "' (read only file ?)\n");
      return false;
    }
    char sectionEnd = ']';
    char sectionStart = '[';
    char tab = '\t';
    char equal = '=';
    string newLine = "\r\n";
    int filePos = 0;
    IniSection lastNewSection = null;
    bool skipping = false;
    bool newSectionsStarted = false;

    while (true) {
      // find next section to save (or altered)
      IniSection section = Sections.First as IniSection;
      IniSection next = null;

      // Sections from the file are written in text order, picking the lowest Position not yet
      // passed.
      if (lastNewSection == null) {
        while (section != null) {
          if (section.Position >= filePos && !section.IsNew) { // read from file?
            if (next == null || section.Position < next.Position) {
              next = section;
            }
          }

          section = section.Next as IniSection;
        }
      } //if

      // Once no file section is left, the rest of the text is copied, then new sections follow in
      // creation order.
      if (next == null) { // no more sections from the file: copy its remaining part, then go on with new sections
        section = Sections.First as IniSection;

        // If the last file section was deleted, skipping is set and its remaining text is dropped.
        if (lastNewSection == null && !skipping) {
          int remaining = ContentLength - filePos;
          Assert.Check(remaining >= 0, "");
          if (remaining > 0) {
            file.WriteString(fileText.Substring(filePos, remaining));
          }
        } //if

        while (section != null) {
          if (section.IsNew && (lastNewSection == null || section.Position > lastNewSection.Position) && (next == null || section.Position < next.Position)) {
            next = section;
          }

          section = section.Next as IniSection;
        }

        // Two blank lines separate new sections from the file text when the file had any content.
        if (next != null && !newSectionsStarted && !next.IsDeleted) {
          if (ContentLength > 0) {
            file.WriteString(newLine);
            file.WriteString(newLine);
          }
          newSectionsStarted = true;
        } //if
        lastNewSection = next;
      } //if

      if (next == null) {
        break;
      }

      {
        IniSection current = next;
        if (current.IsDeleted) {
          if (!current.IsNew) {
            if (!skipping) {
              // The minus one drops the '[' of the deleted section; all text up to its next
              // section is skipped.
              file.WriteString(fileText.Substring(filePos, current.Position - filePos - 1));
            }
            filePos = current.Position + current.Name.Length + 1;
          } //if

          skipping = true;
          continue;
        } //if

        if (current.IsNew) {
          file.WriteChar(sectionStart);
        } else {
          if (!skipping) {
            file.WriteString(fileText.Substring(filePos, current.Position - filePos));
          } else {
            // After a skipped section, the text up to this '[' was dropped, so the bracket is
            // written again.
            file.WriteChar(sectionStart);
          }

          // filePos moves past the name and ']'; the rest of the header line is copied with the
          // first entry.
          filePos = current.Position + current.Name.Length + 1;
          skipping = false;
        } //else

        file.WriteString(current.Name);
        file.WriteChar(sectionEnd);

        IniEntry appendEntry = current.FirstEntry;
        bool firstWrite = true;
        bool firstPass = true;

        // Each pass writes either the next entry added at runtime (KeyStart < 0) or the next entry
        // from the file in text order.
        while (true) {
          // find next entry with negative position, and next entry read from file
          IniEntry entry;
          IniEntry found = null;

          if (appendEntry != null) {
            if (!firstPass) {
              entry = appendEntry.Next as IniEntry;
            } else {
              entry = current.FirstEntry;
              firstPass = false;
            }

            while (entry != null) {
              if (entry.KeyStart < 0) {
                found = entry;
                break;
              }

              entry = entry.Next as IniEntry;
            }

            appendEntry = found;
          }

          if (found == null || firstWrite) {
            var candidate = current.FirstEntry;
            found = null;

            while (candidate != null) {
              // Only entries at or after filePos count, so each file entry is written once.
              if (candidate.KeyStart >= filePos && candidate.KeyStart < filePos + ContentLength) {
                if (found == null || candidate.KeyStart < found.KeyStart) {
                  found = candidate;
                }
              }

              candidate = candidate.Next as IniEntry;
            }
          }

          if (appendEntry != null) { // save a new entry
            if (firstWrite) {
              if (found != null) {
                file.WriteString(fileText.Substring(filePos, found.KeyStart - filePos));
                filePos = found.KeyStart;
              } else {
                // With no file entry to follow, a new entry starts on a fresh line after the
                // header.
                file.WriteString(newLine);
              }
              firstWrite = false;
            }

            entry = appendEntry;
            int keyLength = entry.Key.Length;
            file.WriteString(entry.Key);
            // Pads keys to a 16-column tab stop: a 5-letter key gets two tabs, a 10-letter key
            // one, a 16-letter key none.
            for (; keyLength < 16; keyLength += 8) {
              file.WriteChar(tab);
            }
            file.WriteChar(equal);
            file.WriteChar(tab);
            entry.WriteTo(file);
            file.WriteString(newLine);
          } else if (found != null) { // save it in its position
            entry = found;
            if (entry.KeyStart > filePos) {
              file.WriteString(fileText.Substring(filePos, entry.KeyStart - filePos));
              filePos = entry.KeyStart;
            } else {
              Assert.Check(entry.KeyStart == filePos, "");
            }

            int keyLength = entry.Key.Length;
            // The original text between key and value, such as " = ", is copied back as it was.
            int gapLength = entry.ValueStart - entry.KeyStart - keyLength;
            file.WriteString(entry.Key);

            if (gapLength > 0) {
              file.WriteString(fileText.Substring(entry.KeyStart + keyLength, gapLength));
            } else if (gapLength < 0) {
              Debug.LogError("Ini entry mismatch!");
            }

            entry.WriteTo(file);
            Assert.Check(entry.RawValue != null, "");

            // Skips the old value by its RawValue length, so the trailing comment on that line is
            // kept. For a key with no '=', only the key is skipped.
            if (entry.ValueStart > entry.KeyStart) {
              filePos = entry.ValueStart + entry.RawValue.Length;
            } else {
              filePos = entry.KeyStart + entry.Key.Length;
            }
          } else { // no more items to save
            break;
          }
        }

        if (current.IsNew) {
          file.WriteString(newLine);
          file.WriteString(newLine);
        }
      } //for blocks
    } //while blocks

    DataFile.Close(ref file);
    DataFile.RenameFile(tempName, path);
    return true;
  } //Save

  // Get/Set functions
  public string GetString(string sectionName, string key, string defaultValue = null) {
    var entry = GetEntry(sectionName, key);
    if (entry == null) {
      return Parent != null ? Parent.GetString(sectionName, key, defaultValue) : defaultValue;
    }
    return entry.AsString(defaultValue);
  } //GetString
  public bool GetBool(string sectionName, string key, bool defaultValue = false) {
    return GetInt(sectionName, key, defaultValue ? 1 : 0) != 0;
  }
  public int GetInt(string sectionName, string key, int defaultValue = 0, bool warn = true) {
    var entry = GetEntry(sectionName, key);
    return entry == null ? (Parent != null ? Parent.GetInt(sectionName, key, defaultValue) : defaultValue) : entry.AsInt(warn);
  }
  public long GetLong(string sectionName, string key, long defaultValue, bool warn = true) {
    var entry = GetEntry(sectionName, key);
    return entry == null ? (Parent != null ? Parent.GetLong(sectionName, key, defaultValue) : defaultValue) : entry.AsLong(warn);
  }
  public double GetDouble(string sectionName, string key, double defaultValue, bool warn = true) {
    var entry = GetEntry(sectionName, key);
    return entry == null ? (Parent != null ? Parent.GetDouble(sectionName, key, defaultValue) : defaultValue) : entry.AsDouble(warn);
  }
  public float GetFloat(string sectionName, string key, float defaultValue) {
    return (float)GetDouble(sectionName, key, defaultValue, true);
  }
  public bool SetString(string sectionName, string key, string value) {
    Assert.Check(value != null, "");
    IniEntry entry = GetEntry(sectionName, key, true);
    if (entry != null) { // Refresh / modify
      entry.SetValue(value);
      return true;
    }
    IniSection section = GetSection(sectionName, true, true);
    if (section == null) {
      return false;
    }
    ++entryCount;
    entry = new IniEntry {
      Key = key,
      Value = value
    };
    AddEntry(section, entry);
    entry.RawValue = entry.Value;
    return true;
  } //SetString
  public bool SetBool(string sectionName, string key, bool value) {
    return SetDouble(sectionName, key, value ? 1 : 0);
  }
  public bool SetULong(string sectionName, string key, ulong value) {
    return SetString(sectionName, key, value.ToString());
  }
  public bool SetDouble(string sectionName, string key, double value) {
    IniEntry entry = GetEntry(sectionName, key, true);
    if (entry != null) {
      entry.SetNumber(value); // Refresh / modify
      return true;
    }
    IniSection section = GetSection(sectionName, true, true);
    if (section == null) {
      return false;
    }
    entry = new IniEntry();
    ++entryCount;
    entry.Key = key;
    entry.Value = "0";
    AddEntry(section, entry);
    entry.SetNumber(value);
    return true;
  } //SetDouble

  // Other names the callers use for the members above.
  public bool WriteBool(string sectionName, string key, bool value) { return SetBool(sectionName, key, value); }
  public bool SetUInt(string sectionName, string key, ulong value) { return SetULong(sectionName, key, value); }
  public bool SetUnsigned(string sectionName, string key, ulong value) { return SetULong(sectionName, key, value); }
  public bool SetNumber(string sectionName, string key, double value) { return SetDouble(sectionName, key, value); }
  public bool SetFloat(string sectionName, string key, double value) { return SetDouble(sectionName, key, value); }
  public bool SetValue(string sectionName, string key, double value) { return SetDouble(sectionName, key, value); }
  public bool WriteFloat(string sectionName, string key, double value) { return SetDouble(sectionName, key, value); }

  // Flag a section as deleted (or not), creating it if needed.
  public IniSection SetSectionFlag(string sectionName, bool deleted = true, bool create = true) {
    IniSection section = GetSection(sectionName, create, true);
    if (section != null) {
      section.IsDeleted = deleted;
    }
    return section;
  } //SetSectionFlag

  // Split "Section.Key" or "{Section.Key}".
  public static string[] SplitKey(string path) {
    // Braces are dropped by trimming the first and last character; the last is assumed to be '}'.
    if (path[0] == '{') {
      path = path.Substring(1, path.Length - 2);
    }
    return path.Split('.');
  } //SplitKey

  // Split "Prefix>Section.Key" or "{Prefix>Section.Key}", returning the prefix apart.
  public string[] ParseKeyPath(string path, out string prefix) {
    int start = 0;
    int length = path.Length;
    if (path[0] == '{') {
      start = 1;
      length -= 2;
    }
    int separator = path.IndexOf('>');
    if (separator >= 0) {
      prefix = path.Substring(start, separator - start);
      // Example: "{P>S.K}" gives start 3 and length 3, so path becomes "S.K" and prefix "P".
      length -= separator - start + 1;
      start = separator + 1;
    } else {
      prefix = null;
    }
    if (start > 0) {
      path = path.Substring(start, length);
    }
    string[] parts = path.Split('.');
    // "Self" stands for the section named by SelfSectionName.
    if (parts[0] == "Self") {
      parts[0] = SelfSectionName;
    }
    return parts;
  } //ParseKeyPath

  public IniEntry GetEntryByPath(string path, bool ignoreParent = false) {
    string[] parts = SplitKey(path);
    return GetEntry(parts[0], parts[1], ignoreParent);
  } //GetEntryByPath

  public float GetFloatByPath(string path, float defaultValue = 0f) {
    string[] parts = SplitKey(path);
    return GetFloat(parts[0], parts[1], defaultValue);
  } //GetFloatByPath

  public double GetDoubleByPath(string path, double defaultValue = 0.0) {
    string[] parts = SplitKey(path);
    if (parts.Length != 2) {
      Debug.LogWarningFormat("Warning: '{0}' isn't an Ini{1}", path, MenuItem.DescribeCurrentItem());
      return 0.0;
    }
    return GetDouble(parts[0], parts[1], defaultValue, true);
  } //GetDoubleByPath

  public string GetStringByPath(string path, string defaultValue = "", int flags = 0) {
    string prefix;
    string[] parts = ParseKeyPath(path, out prefix);
    if (prefix == null) {
      return GetString(parts[0], parts[1], defaultValue);
    }
    // With a prefix, the int value is appended as two digits to build a text key: prefix "A" and
    // value 7 look up "A07".
    if (prefix.Length > 0) {
      return Localization.GetText(prefix + string.Format("{0:00}", GetInt(parts[0], parts[1], 0, true)), true, flags);
    }
    // An empty prefix looks up the value text; with no key part, the section part itself is the
    // text key.
    if (parts.Length <= 1) {
      return Localization.GetText(parts[0], true, flags);
    }
    return Localization.GetText(GetString(parts[0], parts[1], string.Empty), true, flags);
  } //GetStringByPath
} //IniFile
