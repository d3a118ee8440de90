namespace MachineDefinition
{
    /// <summary>
    /// Labelled option for a menu entry; the array is stored and returned as the same reference,
    /// not copied.
    /// </summary>
    public struct HeadedValues
    {
        public HeadedValues(string head, string[] values)
        {
            this.head = head;
            this.values = values;
        }

        private string head;
        /// <summary>
        /// Head of data
        /// </summary>
        public string Head { get { return this.head; } }

        private string[] values;
        /// <summary>
        /// Data belong to head
        /// </summary>
        public string[] Values { get { return this.values; } }
    }
}
