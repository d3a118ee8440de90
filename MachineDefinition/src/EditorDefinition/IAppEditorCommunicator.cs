using System.Collections.Generic;

namespace EditorDefinition
{
    /// <summary>
    /// Calls an editor makes back to the hosting application.
    /// </summary>
    public interface IAppEditorCommunicator
    {
        /// <summary>
        /// Metoda zodpovědná za uložení editoru
        /// </summary>
        /// <param name="path">Cesta k souboru, kam se má editor uložit</param>
        void saveEditor(string path);

        /// <summary>
        /// Žádost o skončení editoru
        /// </summary>
        void closeEditor();

        /// <summary>
        /// Metoda, která vrátí pole všech dostupných abstraktních strojů
        /// </summary>
        /// <returns>IEnumerable<IAbstractMachine> - pole abstraktních strojů</returns>
        object showAllAbstractMachines();

        /// <summary>
        /// Returns object rather than a typed collection, so callers must cast the result.
        /// </summary>
        object showAllMachineTypes();
    }
}
