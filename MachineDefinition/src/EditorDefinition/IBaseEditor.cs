using System;

namespace EditorDefinition
{
    /// <summary>
    /// Skeleton editor that additional parts are edited on top of.
    /// </summary>
    public interface IBaseEditor
    {
        /// <summary>
        /// Vrací pointer na grafický editor
        /// </summary>
        Object Visual { get; }
    }
}
