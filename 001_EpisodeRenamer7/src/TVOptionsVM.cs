/*
 * View model for media-renaming options that reads and writes its settings straight through to
 * MediaInfo rather than keeping its own copies. Bound views edit the year check and the extension
 * list through properties and two lazily created commands. Each command edits
 * MediaInfo.MediaExtensions in place, calls MediaInfo.OnSettingsChange with "MediaExtensions",
 * then raises PropertyChanged so the view reads the list again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using TVAPI.Models;

namespace EpisodeRenamer7
{
    public class TVOptionsVM : INotifyPropertyChanged
    {
        public bool IncludeYearCheck
        {
            get { return MediaInfo.IncludeYearCheck; }
            set
            {
                MediaInfo.IncludeYearCheck = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IncludeYearCheck)));
            }
        }

        public List<string> MediaExtensions
        {
            // Returns a new alphabetically sorted list on each read, so items added or removed
            // through this list do not reach MediaInfo.
            get { return MediaInfo.MediaExtensions.OrderBy(x => x).ToList(); }
            set
            {
                MediaInfo.MediaExtensions = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MediaExtensions)));
            }
        }


        private System.Windows.Input.ICommand removeExtensionCommand;
        public event PropertyChangedEventHandler PropertyChanged;

        public System.Windows.Input.ICommand RemoveExtensionCommand
        {
            get
            {
                // Built on first access and then reused, so every binding shares one command
                // instance.
                return removeExtensionCommand ?? (removeExtensionCommand = new RelayCommand(
                          param =>
                          {
                              RemoveMediaExtension(param);
                          }
                      ));
            }
        }


        private System.Windows.Input.ICommand addExtensionCommand;
        public System.Windows.Input.ICommand AddExtensionCommand
        {
            get
            {
                return addExtensionCommand ?? (addExtensionCommand = new RelayCommand(
                          param =>
                          {
                              AddMediaExtension(param);
                          }
                      ));
            }
        }


        /// <summary>
        /// Lets other code that changed MediaInfo.MediaExtensions directly tell the view to reload
        /// the sorted list.
        /// </summary>
        public void RefreshMediaExtensions()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MediaExtensions)));
        }

        private void RemoveMediaExtension(object obj)
        {
            // Expects the clicked ListViewItem, whose DataContext's text is the extension; any
            // other parameter does nothing.
            ListViewItem li = obj as ListViewItem;
            if (li != null)
            {
                MediaInfo.MediaExtensions.Remove(li.DataContext.ToString());
                MediaInfo.OnSettingsChange?.Invoke("MediaExtensions");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MediaExtensions)));
            }
        }

        private void AddMediaExtension(object obj)
        {
            string ext = obj as string;

            if (!string.IsNullOrEmpty(ext))
            {
                // Leading dots are stripped and one to five letters or digits are kept, so ".MKV"
                // adds "MKV", while "mp4.x" or "abcdef" fail and add nothing.
                Match m = Regex.Match(ext, @"^[.]*(?<extension>[a-z\d]{1,5})$", RegexOptions.IgnoreCase);
                if (m.Success && m.Groups["extension"].Success)
                {
                    MediaInfo.MediaExtensions.Add(m.Groups["extension"].Value);
                    MediaInfo.OnSettingsChange?.Invoke("MediaExtensions");
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MediaExtensions)));
                }
            }
        }

    }
}
