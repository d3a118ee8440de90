using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using LocationSetter;

namespace SignalPatternEditor
{
    /// <summary>
    /// Signal pattern mask site (N22p etc.)
    /// </summary>
    internal class SignalGroup : INotifyPropertyChanged
    {
        /// <summary>
        /// Name of site
        /// </summary>
        private string name ;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Raises change notification on every assignment, even when the new name equals
                // the old one.
                name = value;
                OnPropertyChanged( "Name" );
            }
        }

        /// <summary>
        /// Collection that each site has/
        /// </summary>
        private SignalShape[] signalValues;
        public SignalShape[] SignalValues
        {
            get
            {
                return this.signalValues;
            }
            set
            {
                // No change notification is raised here, so a bound view does not learn of a
                // replaced array.
                this.signalValues = value ;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of site. It must be different from name of the each site 
        /// that exsisted already</param>
        internal SignalGroup( string name )
        {
            // Writes the field, not the property, so no PropertyChanged event fires during
            // construction.
            this.name = name;
            // Starts with an empty array rather than null, so callers can enumerate SignalValues
            // at once.
            this.signalValues = new SignalShape[0];
        }

        /// <summary>
        /// It will be fired when the value of member variable of this class was changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is called when one member variable was changed.
        /// </summary>
        /// <param name="name">Member name that was changed</param>
        protected void OnPropertyChanged( string name )
        {
            // Copying the delegate first keeps a handler removed on another thread from leaving a
            // null call between the check and the invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if ( handler != null )
            {
                handler( this , new PropertyChangedEventArgs( name ) );
            }
        }

        /// <summary>
        /// Overriden of standard function. Return a name of this instance.
        /// </summary>
        /// <returns>A String that represents the current SignalGroup instance.</returns>
        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Overriden of standard function. Return a hash code of a name of this instance.
        /// </summary>
        /// <returns>A hash code for the current SignalGroup instance.</returns>
        public override int GetHashCode()
        {
            // Hashes only the name to match Equals; a null name throws here, and renaming a group
            // held in a hash set or dictionary key leaves it under the old hash.
            return this.name.GetHashCode();
        }

        /// <summary>
        /// Compare with custom "==".
        /// </summary>
        /// <param name="obj">The SignalGroup instance you want to compare with</param>
        /// <returns>
        /// true if the objects are with the same value; otherwise, false. 
        /// false if obj is null or not an SignalGroup.
        /// </returns>
        public override bool Equals( object obj )
        {
            // This also accepts derived types, so a SignalGroupWithInitialization equals a plain
            // SignalGroup of the same name.
            if ( ! ( obj is SignalGroup ) )
                return false;

            // Ordinal string comparison: names differing only in case are distinct groups.
            return ( ( SignalGroup )obj ).name == this.name;
        }
    }


    /// <summary>
    /// Site that needs the initialization because this can be often used.
    /// </summary>
    internal class SignalGroupWithInitialization : SignalGroup
    {
        /// <summary>
        /// When it is true, user must set the default value to use it.
        /// </summary>
        private bool isInit ;
        public bool IsInit
        {
            get
            {
                return this.isInit;
            }
            set
            {
                // The value is stored before the event is raised, so handlers read the new state.
                this.isInit = value ;
                OnPropertyChanged( "IsInit" );
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of site</param>
        internal SignalGroupWithInitialization( string name ) : base( name )
        {
            // The default is true, meaning the user must still set a default value.
            this.isInit = true ;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of site</param>
        /// <param name="isInit">First properties. Please see the member "isInit"</param>
        internal SignalGroupWithInitialization( string name , bool isInit ): base( name )
        {
            this.isInit = isInit;
        }
    }
}
