using System;

namespace EditorDefinition
{
    /// <summary>
    /// Editor instance produced by AbstractEditor.loadEditor; it yields both the logic and graphic
    /// halves of the edited machine.
    /// </summary>
    public interface IEditor
    {
        /// <summary>
        /// Metoda, která vrací logickou část daného editoru
        /// </summary>
        /// <param name="episode">Kontext (databáze), ve kterém se má logická část stroje najít (vytvořit)</param>
        /// <returns>Logická část</returns>
        MachineDefinition.MachineLogicWrapper returnMT(string episode);

        /// <summary>
        /// Vrací grafickou reprezentaci stroje
        /// </summary>
        /// <returns>Grafická reprezentace</returns>
        GraphicIO.IOGrafic returnGMT();

        /// <summary>
        /// Metoda, která spustí editor
        /// </summary>
        /// <param name="workArea">Pracovní plocha, do které bude editor vložen</param>
        /// <param name="relativePathToSave">Cesta pro auotmatické ukládaní</param>
        /// <param name="closer">Komunikátor pro komunikaci s nadřazenou aplikací</param>
        void run(Object workArea, String relativePathToSave, IAppEditorCommunicator closer);

        /// <summary>
        /// Metoda, která spustí editor v režimu pro editování dalších součástí stroje
        /// </summary>
        /// <param name="workArea">Updtream rozvrh "kostry" stroje</param>
        /// <param name="understructure">Kostra stroje</param>
        /// <param name="editorScreens">Jednotlivé editorské obrazovky pro editor</param>
        void runAsAdditionalPart(Object workArea, IBaseEditor understructure, out Object[] editorScreens);

        /// <summary>
        /// Metoda pro vytvoření editoru na základě stávajícího stroje
        /// </summary>
        /// <param name="graphic">Grafická reprezentace stroje</param>
        /// <param name="MT">Logická část stroje</param>
        void load(GraphicIO.IOGrafic graphic, MachineDefinition.MachineLogicWrapper MT);

        /// <summary>
        /// Metoda, která provede uklizení editoru po uzavření aplikace
        /// </summary>
        void cleanUp();
    }
}
