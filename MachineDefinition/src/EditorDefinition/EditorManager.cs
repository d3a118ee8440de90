using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using MachineDefinition;

namespace EditorDefinition
{
    /// <summary>
    /// Shared registry of editor plug-ins, filled once by the static constructor and again whenever
    /// the load path changes.
    /// </summary>
    public abstract class EditorManager
    {
        /// <summary>
        /// Cesta k místu, kam se budou automaticky ukládat všechny editory
        /// </summary>
        public static string pathToSaveMachines;

        /// <summary>
        /// Cesta ke složce, ve které jsou uloženy všechny dostupné editory
        /// </summary>
        private static string pathToLoadEditors;
        
        /// <summary>
        /// Slovník s aktuálně aktivními editory
        /// </summary>
        protected static Dictionary<string, AbstractEditor> activeEditors;

        /// <summary>
        /// Jediný konstruktor
        /// </summary>
        static EditorManager()
        {
            // Both paths depend on the working directory at the moment the type is first touched,
            // not on where the executable lives.
            pathToSaveMachines = Directory.GetCurrentDirectory();
            pathToLoadEditors = Directory.GetCurrentDirectory() + @"\Libraries\WPFEditors";
            activeEditors = new Dictionary<string, AbstractEditor>();
            // Loading runs inside the type initializer, so an exception escaping here would make
            // every later use of the type fail.
            loadEditors();
        }

        /// <summary>
        /// Metoda slouží ke změně lokace, ve které se budou nacházet dostupné editory
        /// </summary>
        /// <param name="newPathToLoadEditors">Cesta k novému umístění, kde se nacházejí editory</param>
        public void changePathWhereLoadEditors(string newPathToLoadEditors)
        {
            // Replacing the path throws away every editor loaded before, even if the new folder
            // does not exist; the registry is shared by all instances.
            pathToLoadEditors = newPathToLoadEditors;
            loadEditors();
        }

        /// <summary>
        /// Metoda, která má za úkol načíst všechny editory, které se budou moct v editoru použít
        /// </summary>
        private static void loadEditors()
        {
            //vymažu pokud by tam byly již načtené editory
            activeEditors.Clear();
            //pokud je složka, kde se nachází editory nalezena
            if (Directory.Exists(pathToLoadEditors))
            {
                //vyslechne všechny editory v ní
                String[] filePaths = Directory.GetFiles(pathToLoadEditors, "*.dll");
                //pro každý z nich
                foreach (String filePath in filePaths)
                {
                    // než začnu editor načítat zkontroluji jestli se nejedná o hlavní
                    //model machine definition
                    if (filePath != pathToLoadEditors + @"\MachineDefinition.dll")
                    {
                        // A plug-in that fails to load or instantiate is skipped silently, and the
                        // remaining files are still tried.
                        try
                        {
                            //načtu sestavení
                            Assembly editorDll = Assembly.LoadFile(filePath);
                            //vyslechnu všechny "virtuální" typy v ní
                            Type[] types = editorDll.GetTypes();
                            // A type whose EdditingClass is null is skipped, as it could not be
                            // looked up.
                            foreach (Type type in types)
                            {
                                //pokud je to podtrida Abstraktního editoru
                                if (type.IsSubclassOf(typeof(AbstractEditor)) && !type.IsAbstract)
                                {
                                    // CreateInstance needs a public parameterless constructor; a
                                    // subclass without one makes it throw, which abandons the rest
                                    // of that file. Abstract subclasses are not created.
                                    AbstractEditor loadedEditor = (AbstractEditor)editorDll.CreateInstance(type.FullName);
                                    //zkontroluji jestli ještě nebyl stejný editor načten
                                    if (loadedEditor.EdditingClass != null && !activeEditors.Keys.Contains(loadedEditor.EdditingClass))
                                    {
                                        // The first editor found wins; file enumeration order
                                        // decides which one that is.
                                        activeEditors.Add(loadedEditor.EdditingClass, loadedEditor);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            //jestli je ve vrhnuté výjimce důvod vrhnut
                            if (e is ReflectionTypeLoadException)
                            {
                                //retyponim výjimku
                                ReflectionTypeLoadException ex = e as ReflectionTypeLoadException;
                                //reportuji chyby v loaderu
                                Exception[] loaderExceptions = ex.LoaderExceptions;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Získání editoru pro zadaný abstraktní stroj
        /// </summary>
        /// <param name="editedAM">Editovaný abstraktní stroj</param>
        /// <returns>Generátor daného editoru</returns>
        public static IEditor getEditor(IAbstractMachine editedAM)
        {
            // Throws KeyNotFoundException when no loaded editor handles the machine's
            // EditingClass.
            return activeEditors[editedAM.EditingClass].loadEditor(editedAM); 
        }
    }
}
