/*
 * Keeps two dictionaries, from help file path and from help file, pointing to the same tab,
 * changed together under one lock so both hold matching entries. Enumeration yields the help
 * files, Count reads the path map, and Replace moves a tab to a new file key in both maps. Add
 * throws on a duplicate path or file, so callers check ContainsHelpFile first.
 */
using System.Collections;
using System.Collections.Generic;
using NationalInstruments.HelpViewer.HelpWebServer;

namespace NationalInstruments.HelpViewer.Controls
{
    /// <summary>
    /// Keeps the open help file tabs, indexed both by file path and by help file
    /// </summary>
    internal class TabsDictionary : IEnumerable<NiHelpFile>
    {
        private Dictionary<string, NiHelpFileTabItem> TabsByFileName { get; }
        private Dictionary<NiHelpFile, NiHelpFileTabItem> TabsByContent { get; }

        public int Count => TabsByFileName.Count;

        public NiHelpFileTabItem this[string path] => TabsByFileName[path];

        public NiHelpFileTabItem this[NiHelpFile helpFile] => TabsByContent[helpFile];

        private readonly object mSyncLock = new object();

        public TabsDictionary()
        {
            TabsByFileName = new Dictionary<string, NiHelpFileTabItem>();
            TabsByContent = new Dictionary<NiHelpFile, NiHelpFileTabItem>();
        }

        public IEnumerator<NiHelpFile> GetEnumerator()
        {
            return TabsByContent.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool ContainsPath(string path)
        {
            return TabsByFileName.ContainsKey(path);
        }

        public bool ContainsHelpFile(NiHelpFile helpFile)
        {
            return TabsByContent.ContainsKey(helpFile);
        }

        public void Add(NiHelpFile niHelpFile, NiHelpFileTabItem newBrowserTab)
        {
            lock (mSyncLock)
            {
                // The path map is filled first, so a duplicate path throws before either map
                // changes.
                TabsByFileName.Add(niHelpFile.Path, newBrowserTab);
                TabsByContent.Add(niHelpFile, newBrowserTab);
            }
        }

        /// <summary>
        /// Missing keys are ignored, as Dictionary.Remove returns false rather than throwing.
        /// </summary>
        public void Remove(NiHelpFile niHelpFile)
        {
            lock (mSyncLock)
            {
                TabsByFileName.Remove(niHelpFile.Path);
                TabsByContent.Remove(niHelpFile);
            }
        }

        /// <summary>
        /// The lock is re-entrant for the same thread, so the nested Remove and Add take it again
        /// without blocking; an oldFile with no tab throws KeyNotFoundException before anything
        /// changes.
        /// </summary>
        public void Replace(NiHelpFile oldFile, NiHelpFile newFile)
        {
            lock (mSyncLock)
            {
                var tab = this[oldFile];
                Remove(oldFile);
                Add(newFile, tab);
            }
        }
    }
}
