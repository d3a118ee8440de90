namespace LocationSetter
{
    /// <summary>
    /// Interface for objects working with the LocationSetter program
    /// </summary>
    public interface ISignalLocationSetterUser
    {
        /// <summary>
        /// Used for saving the results of the LocationSetter program after it finishes working. "createdSignals" array includes all the shapes
        /// that the user has saved in the LocationSetter
        /// </summary>
        void save(SignalShape[] createdSignals);
    }
}
