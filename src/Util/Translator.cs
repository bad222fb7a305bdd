/*
 * Holds one loaded language as key-to-text pairs and translates keys through it, falling back to a
 * default the caller gives. Setting LanguageDirectoryPath scans the folder's *.lang files and
 * records each file's languageName value against its path in languages. Setting SelectedLanguage
 * then clears the loaded pairs, resolves the value as a listed language name or else as a file
 * path, reads that file's key=value lines, and stores the file's own languageName as the selected
 * language. Selecting by name therefore needs the directory set first; a file path works without
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Garviza.Util
{
    public class Translator
    {
        private static Translator instance;
        private Dictionary<string, string> dictionary;
        private Dictionary<string, string> languages;
        private string selectedLanguage;
        private string languageDirectoryPath;
        private LogEntries log;
        private bool ignoreErrrors;

        public static Translator Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Translator();
                }
                return instance;
            }
        }

        public string LanguageDirectoryPath
        {
            get { return languageDirectoryPath; }
            set 
            {
                languageDirectoryPath = value;
                readLanguageDirectory(languageDirectoryPath);
            }
        }
        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                // The stored value is the languageName read from the file, so selecting by path,
                // e.g. a file whose languageName is English, stores English; an unknown name or a
                // file without languageName clears the pairs and stores an empty string.
                if (selectedLanguage != value)
                {
                    selectedLanguage = selectLanguage(value);
                }
            }
        }

        public Dictionary<string, string> Languages
        {
            get { return languages; }
        }

        private Translator()
        {
            dictionary = new Dictionary<string, string>();
            languages  = new Dictionary<string, string>();
            selectedLanguage = "";
            
            log = LogEntries.Instance;
            // No other assignment to ignoreErrrors appears in this class, so as shown translate
            // never logs missing keys.
            ignoreErrrors = true;
        }

        public string translate(string key, string defaultTranslation)
        {
            try
            {
                return dictionary[key];
            }
            catch(KeyNotFoundException)
            {
                if (!ignoreErrrors)
                {
                    log.log(LogLevel.error, "Translator: Key not found:" + key + " -> default-Text:" + defaultTranslation);
                }
                return defaultTranslation;
            }
        }

        private String EmptyIfNull(string value)
        {
            return value ?? "";
        }

        private void readLanguageDirectory(String path)
        {
            try
            {
                // A null path is treated like an empty one; any exception while listing files,
                // including one from a bad path, is swallowed and leaves languages as it was.
                // Entries from earlier directories are never removed.
                path = EmptyIfNull(path);

                DirectoryInfo dirInfo = new DirectoryInfo(path);
                foreach (FileInfo fileInfo in dirInfo.GetFiles("*.lang"))
                {
                    // only the language file name should be read now
                    readLanguageFileName(fileInfo.FullName);
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Selects the specific language by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private string selectLanguage(string name)
        {
            string path = "";
            // Cleared before the lookup, so a failed selection leaves no translations and every
            // translate call returns its default.
            dictionary.Clear();
            try
            {
                path = languages[name]; // is name = languageName?
            }
            catch (KeyNotFoundException )
            {
                if (File.Exists(name))  // is name = path of language file name
                {
                    path = name;
                }
            }

            if (path != "")
            {
                // Exceptions from opening or reading the file are not caught here and reach
                // whoever set SelectedLanguage.
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);

                String line;
                line = sr.ReadLine();
                while (line != null)
                {
                    // Only the text before the first '=' and between the first and second '=' is
                    // kept, so 'a=b=c' maps a to b; lines without '=' are skipped and the first
                    // occurrence of a key wins.
                    String[] split = line.Split(new char[]{'='});
                    if (split.Length > 1 && !dictionary.ContainsKey(split[0]))
                    {
                        dictionary.Add(split[0], split[1]);
                    }       
                    line = sr.ReadLine();
                }
                sr.Close();
                fs.Close();

                if (dictionary.ContainsKey("languageName"))
                {
                    return dictionary["languageName"];
                }
            }
            

            return "";
        }

        private string readLanguageFileName(String path)
        {   
            // must be only read to display all languages. The translation class should load only the selected language
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs);

            String line;
            line = sr.ReadLine();
            while (line != null)
            {
                String[] split = line.Split(new char[] { '=' });
                // Reading stops at the first languageName line with an '='. When two files give the
                // same name, the first file found keeps it.
                if (split[0] == "languageName" && split.Length > 1)
                {
                    if (!languages.ContainsKey(split[1]))
                    {
                        languages.Add(split[1], path);
                    }
                    
                    sr.Close();
                    fs.Close();
                    return split[1];
                }
                line = sr.ReadLine();
            }
            sr.Close();
            fs.Close();
            return "";
        }
    }
}
