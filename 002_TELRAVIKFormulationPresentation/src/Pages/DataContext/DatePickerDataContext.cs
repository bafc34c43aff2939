/*
 * Bindable holder for a fixed-size array of nullable dates. PropertyChanged is raised only when
 * the whole array is replaced.
 */
namespace TELRAVIK.Formulation.Presentation.Pages.DataContext
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class DatePickerDataContext : INotifyPropertyChanged
    {
        private DateTime?[] _date;
             
        public DatePickerDataContext(int size)
        {
            this._date = new DateTime?[size];
        }

        /// <summary>
        /// Writing one element through the array, for example Date[0] = value, does not call this
        /// setter and so raises no notification.
        /// </summary>
        public DateTime?[] Date {
            get
            {
                return _date;
            }
            set
            {
                this._date = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in "Date" when this is called from that property's setter.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

       
    }
}
