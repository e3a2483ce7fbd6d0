/*
 * Gives view models a busy flag and a title, each of which raises PropertyChanged on every set,
 * even when the value is unchanged, so bound views read it again. OnPropertyChanged takes the
 * caller's member name when no name is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ClashRoyaleToolkit.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        bool isBusy = false;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        string title = string.Empty;
        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
