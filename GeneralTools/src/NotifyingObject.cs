using System;
using System.ComponentModel;


namespace GeneralTools
{
    /// <summary>
    /// Holds one value of type T and raises PropertyChanged for "Value" on every assignment, even
    /// when the new value equals the old one.
    /// </summary>
    public class NotifyingObject<T> : INotifyPropertyChanged
    {

        private T defaultValue;
        private T forbiddenValue;
        private T value;

        /// <summary>
        /// Exposes the value contained within this object.
        /// </summary>
        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                // Assigning the forbidden value stores the default value instead; with the
                // one-argument constructor both are default(T), so this comparison never changes
                // the stored value.
                if (object.Equals(value, forbiddenValue))
                {
                    this.value = defaultValue;
                }
                else
                {
                    this.value = value;
                }

                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Forbidden and default values are both default(T), so every assigned value is stored as
        /// given.
        /// </summary>
        public NotifyingObject(T value)
        {
            // Constructors write the field directly, so no PropertyChanged is raised for the
            // initial value.
            this.value = value;
            defaultValue = default(T);
            forbiddenValue = default(T);
        }

        public NotifyingObject(T value, T forbiddenValue, T defaultValue)
        {
            this.value = value;
            this.defaultValue = defaultValue;
            this.forbiddenValue = forbiddenValue;
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event for the specified property.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public override int GetHashCode()
        {
            // Hash and equality follow the contained value, so a null reference value throws here.
            return value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Compares the contained values, so an instance equals itself and any NotifyingObject
            // holding an equal value.
            return obj is NotifyingObject<T> && value.Equals(((NotifyingObject<T>)obj).value);
        }

    }

}
