using MachineDefinition;

namespace EditorDefinition
{
    /// <summary>
    /// Base for editor plug-ins; the manager keys each loaded editor by EdditingClass, so two
    /// editors with the same value cannot both be active.
    /// </summary>
    public abstract class AbstractEditor
    {
        /// <summary>
        /// Parametr odkazující na typ abstraktního stroje, který modifikuje
        /// </summary>
        protected string edditingClass;

        /// <summary>
        /// Zapouzdřuje přístup k edditingClass
        /// </summary>
        public string EdditingClass { get { return edditingClass; } }

        /// <summary>
        /// Metoda je zodpovědná za načtení daného editoru
        /// </summary>
        /// <param name="editedAM">Editovaný abstraktní stroj</param>
        /// <returns>Gerenátor editoru</returns>
        public abstract IEditor loadEditor(IAbstractMachine editedAM);
    }
}
