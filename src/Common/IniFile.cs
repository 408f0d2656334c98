/*
 * Keeps an INI settings file in memory as sections of keys, parses it from disk and writes it back
 * with rolling backups. Load validates the file, restores the newest valid backup when needed,
 * then parses lines into IniSection and IniKey objects held in case-insensitive dictionaries. Save
 * writes them in name order after backUp has copied the previous file. Callers change values
 * through SetKeyValue and related methods and mark them with RequestSave. A background thread
 * started in the constructor saves pending changes every 30 seconds until Close cancels it, and a
 * lazily created shared instance loads Acc.ini from the application directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Threading;
using System.Text.RegularExpressions;
using System.IO;

namespace TorleLix.Common
{
    public class IniFile
    {
        #region Constructors

        /// <summary>
        /// With load left at true the global file is read right away; pass false to get an empty
        /// instance for a later Load.
        /// </summary>
        public IniFile(bool load = true)
        {
            _sections = new Dictionary<string, IniSection>(StringComparer.InvariantCultureIgnoreCase);

            // Changes the process-wide current directory so that relative names used here, such as
            // Acc.ini and the backup folder, resolve next to the application binaries.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            // we create an object that will be signaled when this object gets destroyed
            _waitObject = new CancellationTokenSource();

            // we start a thread to save the ini every x seconds if there have been changes
            _saver = new Thread(SaveWorker);
            // The saver thread starts before loading and runs until Close cancels _waitObject; it
            // only writes when HasPendingChanges is set.
            _saver.Start();

            if(load)
            {
                Load(GlobalFileTitle);
            }
        }
        #endregion Constructors

        public static IniFile Instance => instance.Value;

        #region Properties

        /// <summary>
        /// Set by RequestSave and cleared after a successful Save; read by the saver thread and by
        /// Close.
        /// </summary>
        public bool HasPendingChanges { get; protected set; }
        /// <summary>
        /// Case-insensitive map from section name to section; IniSection.SetName re-keys entries
        /// here, so a section's Name and its dictionary key stay in step.
        /// </summary>
        public Dictionary<string, IniSection> _sections { get; set; }

        public String FileName { get; protected set; }

        /// <summary>
        /// True when there are no sections or only COMMON; backUp makes no timestamped copies of
        /// such a file.
        /// </summary>
        public bool Empty => Sections.Count == 0 || (Sections.Count == 1 && Sections[0].Name == "COMMON");

        /// <summary>
        /// Builds a fresh list sorted by name on each access, so Save writes sections
        /// alphabetically and callers hold a copy rather than the dictionary itself.
        /// </summary>
        public List<IniSection> Sections => _sections.Values.OrderBy(s => s.Name).ToList();

        public const String GlobalFileTitle = "Acc.ini";

        #endregion Properties

        #region Fields

        /// <summary>
        /// Serializes whole Save runs, so the build, backup and write of one save never interleave
        /// with another.
        /// </summary>
        private readonly Lock saveLock = new Lock();

        private readonly Thread _saver;
        private readonly CancellationTokenSource _waitObject;

        #endregion Fields

        /// <summary>
        /// Writes every section and key to fileName and makes it the current FileName. Inside the
        /// lock the text is built first, then backUp copies the old file, and only then is the file
        /// overwritten, so the .bak copy holds the previous contents. A key whose value is null or
        /// empty is written as a bare name, so on reload it comes back as a flag with a null value.
        /// </summary>
        public void Save(String fileName)
        {
            FileName = fileName;
            
            using (saveLock.EnterScope())
            {
                // Build INI
                StringBuilder content = new StringBuilder();
                foreach (IniSection section in Sections)
                {
                    content.AppendLine($"[{section.Name}]");
                    foreach (IniSection.IniKey key in section.Keys)
                    {
                        // Just a name without any '=' (value) is used sometimes
                        // especially with boolean flags.
                        if (!string.IsNullOrEmpty(key.Value))
                        {
                            content.AppendLine($"{key.Name}={key.Value}");
                        }
                        else
                        {
                            content.AppendLine($"{key.Name}");
                        }
                    }
                }

                // BACKUP_INI set to 0 limits the backup to the single .bak copy; any other value,
                // including a missing key, also allows timestamped copies.
                backUp(GetKeyValue("COMMON", "BACKUP_INI")=="0");

                // Now, save to file
                File.WriteAllText(FileName, content.ToString());
                // Cleared only after the write succeeds; if WriteAllText throws, the flag stays
                // set and the saver tries again on a later pass.
                HasPendingChanges = false;
                InvokeOnSave();
            }
        }

        /// <summary>
        /// Ends the saver thread's wait loop, then flushes any unsaved change to the current
        /// FileName; the finalizer also calls this.
        /// </summary>
        public void Close()
        {
            _waitObject.Cancel();

            // if it was changed, we save it
            if(HasPendingChanges)
            {
                Save(FileName);
            }
        }

        /// <summary>
        /// Accepts a file only if it exists and holds no control characters other than whitespace;
        /// a file containing a NUL character fails, while tabs and line breaks pass.
        /// </summary>
        protected bool Validate(string fileName)
        {
            return File.Exists(fileName) && !File.ReadAllText(fileName).Where(c => Char.IsControl(c) && !Char.IsWhiteSpace(c)).Any();
        }

        /// <summary>
        /// Makes up to five attempts: each picks the newest *.ini.bak in the current directory, or
        /// else the newest *.ini in the backup folder, and copies it over targetFileName if
        /// validationMethod accepts it. A rejected candidate is deleted, so the next attempt falls
        /// back to the next newest file. Returns false when the backup folder is missing or no
        /// candidate passes within five tries.
        /// </summary>
        public bool RestoreBackup(string targetFileName, Func<string, bool> validationMethod)
        {
            if (Directory.Exists("backup"))
            {
                for(int i = 0; i < 5; i++)
                {
                    // Combining backup with .. and resolving it yields the current directory,
                    // where the .bak copies of relative file names are written.
                    string fileName = Directory.EnumerateFiles(Path.GetFullPath(Path.Combine("backup", "..")), "*.ini.bak").OrderByDescending(f => new FileInfo(f).LastWriteTimeUtc).FirstOrDefault();
                    if(fileName == null)
                    {
                        fileName = Directory.EnumerateFiles("backup", "*.ini").OrderByDescending(f => new FileInfo(f).LastWriteTimeUtc).FirstOrDefault();
                    }

                    if (!String.IsNullOrEmpty(fileName))
                    {
                        if (validationMethod(fileName))
                        {
                            File.Copy(fileName, targetFileName, true);
                            return true;
                        }
                        else
                        {
                            File.Delete(fileName);
                        }
                    }
                }
            }
            return false;
        }

        // Load full IniFile from file
        public void Load(string fileName, bool merge)
        {
            // An invalid or missing file is first replaced from a valid backup if one exists; the
            // restore result is ignored and parsing goes ahead either way.
            if (!this.Validate(fileName))
            {
                this.RestoreBackup(fileName, this.Validate);
            }

            // If not merging, Remove all the sections first
            if (!merge)
            {
                // With merge, sections read here join the existing ones, and keys that carry a
                // value in the file overwrite the in-memory value.
                RemoveAllSections();
            }

            bool forceSave = false;
            // !not threadsave
            if (!File.Exists(fileName))
            {
                try
                {
                    // A missing file is created empty and saved at the end of Load, so even a
                    // first start leaves a file on disk.
                    File.Create(fileName).Close();
                }
                catch (UnauthorizedAccessException)
                {
                    // When the application directory is not writable, the file moves to an
                    // application-data subfolder and FileName points there from then on.
                    fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "torlelix.de", GlobalFileTitle);
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    File.Create(fileName).Close();
                }
                forceSave = true;
            }
            FileName = fileName;

            IniSection currentSection = null;
            using StreamReader source = new StreamReader(fileName);

            // Comment lines are those whose first non-whitespace character is #.
            Regex _rgxComments = new Regex(@"^([\s]*#.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Matches a bracketed name on a line of its own; for example '[ main ]' yields 'main
            // ', which is upper-cased and then trimmed by AddSection to MAIN.
            Regex _rgxSections = new Regex(@"^[\s]*\[[\s]*([^\[\s].*[^\s\]]?)[\s]*\][\s]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Succeeds on any line that contains '='; only the whole match is used below, and the
            // groups are not read.
            Regex _rgxKeys = new Regex(@"([^=\s]*)[^=]*=(.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // !not threadsave
            while (!source.EndOfStream)
            {
                Match matches = null;
                String line = source.ReadLine();

                // Section headers are tested first, so a line like '[A=B]' opens a section named
                // A=B instead of becoming a key.
                if (_rgxSections.Match(line).Success)
                {
                    matches = _rgxSections.Match(line);
                    currentSection = AddSection(matches.Groups[1].Value.ToUpper());
                }
                else if (line != String.Empty)
                {
                    if (_rgxComments.Match(line).Success)
                    {
                        // Lines that start with a '#' are ignored
                    }
                    else if (currentSection != null)
                    {
                        if (_rgxKeys.Match(line).Success)
                        {
                            // If a key has no value set, we just assume a boolean flag.
                            // We do not split at '=' in this case since it may contain '='.
                            matches = _rgxKeys.Match(line);
                            // Splits only at the first '=', so 'Limit = 5=6' gives the key name
                            // 'LIMIT ', which AddKey trims to LIMIT, and the value ' 5=6' with its
                            // leading space kept.
                            String[] matches2 = matches.Groups[0].Value.Split('=', 2);
                            IniSection.IniKey newKey = currentSection.AddKey(matches2[0].ToUpper());
                            // AddKey returns null for a blank name, as with a line like '=value',
                            // and such a line is dropped.
                            if (newKey != null)
                            {
                                newKey.Value = matches2[1];
                            }
                        }
                        else
                        {
                            // A line without '=' becomes a flag key with a null value, while a
                            // whitespace-only line trims to nothing and AddKey drops it. Key lines
                            // before the first section header are ignored because currentSection
                            // is still null.
                            currentSection.AddKey(line.ToUpper());
                        }
                    }
                }
            }
            source.Close();

            if (forceSave)
            {
                Save(fileName);
            }
        }
        /// <summary>
        /// Rereads FileName without merging, which replaces all in-memory sections, then raises
        /// OnReload.
        /// </summary>
        public void Reload()
        {
            Load(FileName, false);
            InvokeOnReload();
        }

        // Thread to save all the changes every x seconds (main thread method)
        private void SaveWorker()
        {
            try
            {
                // WaitOne returns true as soon as Close cancels the token, which ends the loop;
                // otherwise it times out after 30 seconds and the pending flag is checked.
                while (!_waitObject.IsCancellationRequested && !_waitObject.Token.WaitHandle.WaitOne(30000)) // waits 30s or until cancellation is requested
                {
                    if (HasPendingChanges)
                    {
                        try
                        {
                            Save(FileName);
                        }
                        catch (InvalidOperationException)
                        {
                            // Sections changed while writing; the pending flag stays set, so the next pass retries.
                        }
                    }
                }
            }
            catch(OperationCanceledException)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Copies the current file to FileName.bak, replacing the previous one. Unless onlyTemp is
        /// set, it also keeps up to BACKUP_INI.TIMES timestamped copies in a backup folder. Any
        /// exception after the folder step is swallowed, so a failed backup never stops Save from
        /// writing.
        /// </summary>
        public void backUp(bool onlyTemp)
        {
            string backupPath = @"backup";
            try
            {
                // The folder is only created when timestamped copies may be needed; a denied
                // create switches to a backup folder under application data.
                if (!onlyTemp && !Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                backupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "torlelix.de", "backup");

                if (!onlyTemp && !Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }
            }
            try
            {
                if (!File.Exists(this.FileName))
                {
                    return; // nothing to back up
                }

                File.Copy(this.FileName, this.FileName + ".bak", true); // create a backup file that is overwritten (single file backup)

                //  extended backup, more copies.
                int max_count = 0;
                // A missing or non-numeric value parses to 0, which turns the timestamped copies
                // off.
                int.TryParse(this.GetKeyValue("COMMON", "BACKUP_INI.TIMES"), out max_count);
                if (onlyTemp || (max_count <= 0) || this.Empty)
                {
                    return; // no additional backup files
                }

                // Prefixes the file name with the local time to the second, so two saves within
                // the same second overwrite one copy.
                File.Copy(this.FileName, Path.Combine(backupPath, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss_") + Path.GetFileName(FileName)), true);

                //cleanup
                string[] backupFiles = Directory.GetFiles(backupPath, "*" + Path.GetFileName(this.FileName)).OrderBy(p => new FileInfo(p).CreationTime).ToArray();

                if (backupFiles.Count() > max_count)
                {
                    // Deletes the surplus from the front of the list; with BACKUP_INI.TIMES at 3
                    // and five matching files, the two oldest are removed.
                    for (int i = 0; i < backupFiles.Count() - max_count; i++) // cleanup only last old files, got for more iterations until max count is there..
                    {
                        File.Delete(backupFiles[i]); // delete oldest file
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #region Events

        /// <summary>
        /// Both events are raised through BaseProgram.InvokeEvent. OnSave fires inside the save
        /// lock after each successful write, and OnReload fires after Reload has loaded the file.
        /// </summary>
        public event EventHandler OnReload;
        public event EventHandler OnSave;

        protected void InvokeOnReload()
        {
            BaseProgram.InvokeEvent(OnReload, this, EventArgs.Empty);
        }

        protected void InvokeOnSave()
        {
            BaseProgram.InvokeEvent(OnSave, this, EventArgs.Empty);
        }

        #endregion Events

        /// <summary>
        /// Only marks the data as changed; the saver thread writes it within about 30 seconds, or
        /// Close does if it runs first.
        /// </summary>
        public void RequestSave()
        {
            HasPendingChanges = true;
        }

        // Destructor
        ~IniFile()
        {
            Close();
        }

        #region Static methods

        /// <summary>
        /// Replaces the loaded settings with another file and saves them as the global file. Before
        /// that, the current file is copied to FileName.bak, or if that exists to the first free
        /// FileName.bak.0 through .bak.9; when all ten exist, no copy is made. Load makes filename
        /// the current FileName, so backUp(true) copies the imported file to its own .bak, and Save
        /// then writes everything to Acc.ini and points FileName back there.
        /// </summary>
        public void importIni(string filename)
        {
            if (!File.Exists(FileName + ".bak"))
            {
                File.Copy(FileName, FileName + ".bak");
            }
            else
            {
                for (int i = 0; i < 10; i++)
                {
                    if (!File.Exists(FileName + ".bak." + i))
                    {
                        File.Copy(FileName, FileName + ".bak." + i);
                        break;
                    }
                }
            }
            Load(filename);
            backUp(true);
            Save(GlobalFileTitle);
        }

        /// <summary>
        /// Non-merging load: all sections are replaced by the file's contents.
        /// </summary>
        public void Load(string filename)
        {
            Load(filename, false);
        }

        /// <summary>
        /// Replaces one section with the same-named section of another file, matched after
        /// upper-casing blockname. The local section is removed even when the other file lacks it,
        /// and in that case the block is simply gone.
        /// </summary>
        public void ImportBlockFromFile(String filename, String blockname)
        {
            // The helper instance first loads the global file and starts its own saver thread
            // before Load replaces its contents; Close at the end stops that thread.
            IniFile source = new IniFile();
            source.Load(filename);
            blockname = blockname.ToUpper();

            _sections.Remove(blockname);

            if (source._sections.ContainsKey(blockname))
            {
                // The section's keys are copied into a new section owned by this file.
                _sections.Add(blockname, AttachCopy(source._sections[blockname], blockname));
            }
            source.Close();
        }

        private static readonly string[] SPECIAL_BLOCKS = { "GUI", "COMMON", "SERVER" };
        private static readonly string SPECIAL_BLOCKv3 = "init";

        /// <summary>
        /// With versionThree, the name is compared to init ignoring case; otherwise it must exactly
        /// equal GUI, COMMON or SERVER, so 'gui' does not count.
        /// </summary>
        public static bool isSpecialBlock(String BlockName, bool versionThree = false)
        {
            if (versionThree)
            {
                return SPECIAL_BLOCKv3.Equals(BlockName.ToLower());
            }
            return SPECIAL_BLOCKS.Contains(BlockName);
        }

        #endregion Static methods

        #region Sections


        /// <summary>
        /// Trims the name and returns the existing section if one matches ignoring case; otherwise
        /// it creates and registers a new one. The name is not upper-cased here; callers such as
        /// Load and SetKeyValue do that first.
        /// </summary>
        public IniSection AddSection(String section)
        {
            section = section.Trim();

            if(_sections.ContainsKey(section))
            {
                return _sections[section];
            }

            IniSection newSection = new IniSection(this, section);
            _sections[section] = newSection;

            return newSection;
        }

        // Copy a settings set to a new one while keeping username and password
        public IniSection CopySection(String section, String newSection)
        {
            // Fills newSection with copies of every key of section, replacing any existing target.
            // If the target existed, its USER, PASSWORD, URL and three tavern statistic keys are
            // carried into the copy, and the login count and session keys are blanked.
            section = section.Trim();
            newSection = newSection.Trim();

            if(_sections.ContainsKey(section))
            {
                // copy a new IniSection class with the current data
                IniSection copy = GetSection(section);
                // AttachCopy creates new key objects, so later edits to either section do not
                // affect the other.
                copy = AttachCopy(copy, newSection);

                // already existing? take over username and password!
                if(_sections.ContainsKey(newSection))
                {
                    // get the current data of the target we want to replace
                    IniSection old = GetSection(newSection);
                    // copy values from there to the fresh copy
                    TakeOverKey(old, copy, "USER");
                    TakeOverKey(old, copy, "PASSWORD");
                    TakeOverKey(old, copy, "URL");
                    // Also from old version of IniFile: Taverns ;TAVERN.SMART.XP_AVERAGE,TAVERN.SMART.GOLD_AVERAGE, TAVERN.SMART.QUEST_COUNT
                    TakeOverKey(old, copy, "TAVERN.SMART.XP_AVERAGE");
                    TakeOverKey(old, copy, "TAVERN.SMART.GOLD_AVERAGE");
                    TakeOverKey(old, copy, "TAVERN.SMART.QUEST_COUNT");
                    // we are a new account - so lose the session stuff:
                    copy.AddKey("LOGINCOUNT").Value = "";
                    copy.AddKey("CRYPID").Value = "";
                    copy.AddKey("CRYPKEY").Value = "";
                    copy.AddKey("SID").Value = "";
                }
                // add the copy to the ini class
                _sections[newSection] = copy;
                return copy;
            }
            else
            {
                // the source section to copy does not exist
                // create the file skeleton now so the copy will work
                IniSection newS = new IniSection(this, section);
                _sections[section] = newS;
                newS = AddSection(newSection);
                // now return it. Copy has been done succesfully
                return newS;
            }
        }

        private static void TakeOverKey(IniSection from, IniSection to, String key)
        {
            // The key is removed from the target first, so a key that is absent in from ends up
            // absent in to as well.
            IniSection.IniKey oldKey = from.GetKey(key);
            to.RemoveKey(key);
            if (oldKey != null)
            {
                CopyKey(oldKey, to);
            }
        }

        private IniSection AttachCopy(IniSection from, String name)
        {
            // The new section belongs to this file but is not registered in _sections; callers do
            // that.
            IniSection target = new IniSection(this, name);
            foreach (IniSection.IniKey key in from.Keys)
            {
                CopyKey(key, target);
            }
            return target;
        }

        // A flag key keeps its null value.
        private static void CopyKey(IniSection.IniKey key, IniSection to)
        {
            IniSection.IniKey newKey = to.AddKey(key.Name);
            // Only a non-null value is assigned because the Value setter interns, and
            // string.Intern rejects null.
            if (key.Value != null)
            {
                newKey.Value = key.Value;
            }
        }

        public bool RemoveSection(String section)
        {
            section = section.Trim();
            return RemoveSection(GetSection(section));
        }
        /// <summary>
        /// Removes the section under its Name; null, as returned by a lookup of a missing name,
        /// gives false.
        /// </summary>
        public bool RemoveSection(IniSection section)
        {
            if(section == null)
            {
                return false;
            }
            try
            {
                _sections.Remove(section.Name);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool RemoveAllSections()
        {
            _sections.Clear();
            return _sections.Count == 0;
        }

        public IniSection GetSection(String section)
        {
            // Trims the name, and the dictionary ignores case, so ' common ' finds COMMON.
            return _sections.TryGetValue(section.Trim(), out IniSection retn) ? retn : null;
        }

        #endregion Sections

        #region Keys

        public bool HasKey(string section, string key)
        {
            // True only for an existing key with a value; a flag key read from a bare name has a
            // null value and counts as absent.
            return GetSection(section)?.GetKey(key)?.Value != null;
        }

        public string GetKeyValue(string section, string key)
        {
            // A missing section, a missing key and a flag key all give the empty string.
            return GetSection(section)?.GetKey(key)?.Value ?? string.Empty;
        }

        /// <summary>
        /// Upper-cases both names, creates the section and key as needed and overwrites the value,
        /// which must not be null since the setter interns it. HasPendingChanges is not set here,
        /// so the change reaches disk only after RequestSave or an explicit Save. False comes only
        /// from a blank key name.
        /// </summary>
        public bool SetKeyValue(string section, string key, string value)
        {
            IniSection sect = AddSection(section.ToUpper());
            if (sect == null)
            {
                return false;
            }
            IniSection.IniKey tkey = sect.AddKey(key.ToUpper());
            if (tkey == null)
            {
                return false;
            }
            tkey.Value = value;
            return true;
        }

        public bool RenameSection(String section, String newSection)
        {
            // False when the section is missing, the new name is blank, or another section already
            // has that name.
            return GetSection(section.ToUpper())?.SetName(newSection.ToUpper()) ?? false;
        }

        public bool RenameKey(String section, String key, String newKey)
        {
            var sect = GetSection(section);
            if(sect == null)
            {
                return false;
            }
            // Lookups ignore case, so only the new name is upper-cased; the result is false for a
            // missing section or key, a blank name, or a name already used by another key.
            return sect.GetKey(key)?.SetName(newKey.ToUpper()) ?? false;
        }

        /// <summary>
        /// A missing section or missing keys are skipped without error.
        /// </summary>
        public void DeleteKey(String section, params String[] keys)
        {
            var sect = GetSection(section);
            if (sect == null)
            {
                return;
            }

            foreach (String key in keys)
            {
                var ikey = sect.GetKey(key);
                if (ikey != null)
                {
                    sect.RemoveKey(ikey);
                }
            }
        }

        /// <summary>
        /// Moves each named key from section to newSection, creating the target section as needed;
        /// flag keys stay flags, and valued keys go through SetKeyValue, which upper-cases the
        /// names.
        /// </summary>
        public void MoveKey(String section, String newSection, params String[] keys)
        {
            var sect = GetSection(section.ToUpper());
            if (sect == null)
            {
                return;
            }
            foreach (String key in keys)
            {
                var ikey = sect.GetKey(key.ToUpper());
                if (ikey != null)
                {
                    sect.RemoveKey(ikey);
                    if (ikey.Value == null)
                    {
                        AddSection(newSection.ToUpper()).AddKey(key.ToUpper());
                    }
                    else
                    {
                        SetKeyValue(newSection, key, ikey.Value);
                    }
                }
            }
        }

        #endregion Keys
        #region Singleton

        /// <summary>
        /// Lazy&lt;T&gt; builds the shared instance once, on first access to Instance, even across
        /// threads; that construction loads Acc.ini.
        /// </summary>
        private static readonly Lazy<IniFile> instance = new Lazy<IniFile>(() => new IniFile());

        #endregion

        // Class that represents an ini file section
        public class IniSection
        {
            #region Constructors

            /// <summary>
            /// Keys start empty in a case-insensitive dictionary; IniFile registers the section
            /// under its name separately.
            /// </summary>
            protected internal IniSection(IniFile parent, String section)
            {
                _iniFile = parent;
                Name = section;
                _keys = new Dictionary<string, IniKey>(StringComparer.InvariantCultureIgnoreCase);
            }
            #endregion Constructors

            #region Properties

            /// <summary>
            /// Case-insensitive map from key name to key; IniKey.SetName re-keys entries here.
            /// </summary>
            public Dictionary<string, IniKey> _keys { get; set; }

            /// <summary>
            /// Returns a fresh list sorted by name, so Save writes keys alphabetically.
            /// </summary>
            public List<IniKey> Keys => new List<IniKey>(_keys.Values.OrderBy(k => k.Name));

            private IniFile _iniFile;

            private String _name;

            public String Name
            {
                get => _name;
                set => _name = String.Intern(value);
            }

            /// <summary>
            /// Deep-copies the section: the clone gets new key objects and no parent file, so
            /// SetName on it only changes its Name without touching any dictionary.
            /// </summary>
            public IniSection clone()
            {
                IniSection clone = (IniSection)MemberwiseClone();
                clone._iniFile = null; // this is not copieable.
                clone._keys = new Dictionary<String, IniKey>(StringComparer.InvariantCultureIgnoreCase);
                foreach(IniKey key in _keys.Values)
                {
                    CopyKey(key, clone);
                }
                return clone;
            }

            #endregion Properties

            /// <summary>
            /// Unlike Save, this writes a flag key as 'NAME=' because a null value concatenates as
            /// empty.
            /// </summary>
            public override string ToString()
            {
                StringBuilder content = new StringBuilder();
                content.AppendLine("[" + Name + "]");
                foreach (var kvp in Keys)
                {
                    content.AppendLine(kvp.ToString());
                }
                return content.ToString();
            }

            #region Keys

            /// <summary>
            /// Trims the name, returns null for a blank one, and returns the existing key when the
            /// name is already present ignoring case; names are stored as given, not upper-cased.
            /// </summary>
            public IniKey AddKey(String key)
            {
                key = key.Trim();
                if (key.Length == 0) return null;

                key = String.Intern(key);
                if (_keys.ContainsKey(key))
                {
                    return _keys[key];
                }
                IniKey newKey = new IniKey(this, key);

                _keys[key] = newKey;

                return newKey;
            }

            public bool RemoveKey(String key)
            {
                return RemoveKey(GetKey(key));
            }
            /// <summary>
            /// Removes the key under its current Name; null, as from GetKey on a missing name,
            /// gives false.
            /// </summary>
            public bool RemoveKey(IniKey key)
            {
                if(key == null)
                {
                    return false;
                }
                try
                {
                    _keys.Remove(key.Name);
                    return true;
                }
                catch(Exception)
                {
                    return false;
                }
            }

            public bool RemoveAllKeys()
            {
                _keys.Clear();
                return _keys.Count == 0;
            }

            public IniKey GetKey(String key)
            {
                key = key.Trim();
                return _keys.TryGetValue(key, out IniKey retn) ? retn : null;
            }

            #endregion Keys

            #region modifiers

            /// <summary>
            /// Renames this section and re-keys it in the owning file. A blank name fails, and so
            /// does a name held by another section; renaming to the same name in another case
            /// succeeds because the lookup finds this section. The old entry is removed before the
            /// new one is added.
            /// </summary>
            public bool SetName(String section)
            {
                section = section.Trim();
                if(section.Length == 0)
                {
                    return false;
                }

                if(_iniFile == null)
                {
                    Name = section;
                    return true;
                }

                // cannot rename to an existing setting name
                var existing = _iniFile.GetSection(section);
                if (existing != this && existing != null)
                {
                    return false;
                }

                try
                {
                    _iniFile._sections.Remove(Name);
                    _iniFile._sections[section] = this;
                    Name = section;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            #endregion modifiers

            // Class that represents an ini file key
            public class IniKey
            {
                #region Constructors

                /// <summary>
                /// Keys are created through IniSection.AddKey, which passes an already trimmed
                /// name.
                /// </summary>
                protected internal IniKey(IniSection parent, String key)
                {
                    _section = parent;
                    Name = key;
                }

                #endregion Constructors

                #region Properties

                private readonly IniSection _section;

                private String _name;
                private String _value;

                public String Name
                {
                    get => _name;
                    private set => _name = String.Intern(value);
                }
                public String Value
                {
                    get => _value;
                    // string.Intern throws on null, so Value reads null for flag keys but cannot
                    // be set to null.
                    set => _value = String.Intern(value);
                }

                /// <summary>
                /// Shallow copy: the clone shares the parent section and is not registered in its
                /// key dictionary.
                /// </summary>
                public IniKey clone()
                {
                    return (IniKey)MemberwiseClone();
                }

                #endregion Properties

                #region modifiers

                /// <summary>
                /// Follows the same rules as IniSection.SetName, applied to the parent section's
                /// key dictionary.
                /// </summary>
                public bool SetName(String key)
                {
                    key = key.Trim();
                    if (key.Length == 0)
                    {
                        return false;
                    }

                    var existing = _section.GetKey(key);
                    if (existing != this && existing != null)
                    {
                        return false;
                    }

                    try
                    {
                        _section._keys.Remove(Name);
                        _section._keys[key] = this;
                        Name = key;
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                #endregion modifiers

                public override string ToString()
                {
                    return Name + "=" + Value;
                }
            }
        }
    }
}
