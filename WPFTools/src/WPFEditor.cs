using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using EditorDefinition;
using MachineDefinition;
using GraphicIO;

namespace WPFTools
{
    /// <summary>
    /// Class what overides all of its abstract parents.
    /// Implements the major part of user interface for logic process.
    /// Support knowing of understrucrure in hirarchy of machines.
    /// </summary>
    public abstract class WPFEditor : IBaseEditor, IEditor
    {
        protected string pathToSave;
        protected Style tabControlStyle, tabItemStyle;
        protected IAbstractMachine editedMachine; //all logical information will be saved in this
        protected IEditor[] editorsOfAdditionalParts; //all editors of additional parts of this part
        protected IBaseEditor baseMachine; //understructure in hirarchy
        protected static IAppEditorCommunicator closer; //special comunicator to application
        protected Grid workArea; //drawing area

        /// <summary>
        /// Generates editing screens.
        /// </summary>
        /// <param name="editedMachine">machine what should be edited</param>
        public WPFEditor(IAbstractMachine editedMachine)
        {
            this.editedMachine = editedMachine;

            //obtain editors of additional parts
            List<IEditor> aparts = new List<IEditor>();
            IEditor partEditor;
            foreach (IAbstractMachine part in editedMachine.AdditionalParts)
            {
                try
                {
                    partEditor = EditorManager.getEditor(part);
                    aparts.Add(partEditor);
                }
                catch
                {
                    //nothing
                }
            }
            editorsOfAdditionalParts = aparts.ToArray();
        }

        #region IEditor METHODS

        /// <summary>
        /// Generates tab control with local editor screens and support methods.
        /// Calls addition of editors for additional parts if are present.
        /// </summary>
        /// <param name="workArea">drawing area, must be WPF Grid</param>
        /// <param name="pathToSave">path to save machine in</param>
        /// <param name="closer">comunicator with main program</param>
        public virtual void run(Object workArea, String pathToSave, IAppEditorCommunicator closer)
        {
            if (!(workArea is Grid))
                throw new Exception("WPF editor needs Grid to display.");

            this.pathToSave = pathToSave;
            this.workArea = workArea as Grid;
            WPFEditor.closer = closer;
            baseMachine = null;

            this.workArea.Children.Clear();

            //main container
            TabControl ret = new TabControl();
            ret.Loaded += tabControlLoaded; //to set left manu bar
            ret.TabStripPlacement = Dock.Left;
            if (tabControlStyle != null)
                ret.Style = tabControlStyle;
            if (tabItemStyle != null)
                ret.ItemContainerStyle = tabItemStyle;

            //main part info
            TabItem[] localScreens = getLocalEditorScreens();
            foreach (TabItem ti in localScreens)
            {
                ret.Items.Add(ti);
            }

            //other parts info
            Object[] editorPages;
            foreach (IEditor editor in editorsOfAdditionalParts)
            {
                editor.runAsAdditionalPart(workArea, this, out editorPages);
                foreach (Object presenter in editorPages)
                {
                    ret.Items.Add(presenter);
                }
            }

            //save button
            ret.Items.Add(createSaveTab());

            //finalization
            this.workArea.Children.Add(ret);
        }

        /// <summary>
        /// Facilitates connections of submachines.
        /// </summary>
        /// <param name="workArea">logic area to continue drawing at</param>
        /// <param name="understructure">base machine in hirarchy</param>
        /// <param name="editorScreens">processed from local problems</param>
        public virtual void runAsAdditionalPart(Object workArea, IBaseEditor understructure, out Object[] editorScreens)
        {
            if (!(workArea is Grid))
            {
                editorScreens = new TabItem[0];
            }
            this.workArea = workArea as Grid;
            baseMachine = understructure;

            List<Object> ret = new List<Object>(getLocalEditorScreens());
            Object[] editorPages;
            foreach (IEditor editor in editorsOfAdditionalParts)
            {
                editor.runAsAdditionalPart(workArea, this, out editorPages);
                ret.AddRange(editorPages);
            }

            editorScreens = ret.ToArray();
        }
        #endregion

        #region ABSTRACT METHODS

        /// <summary>
        /// Returns local possible editor tabs.
        /// </summary>
        /// <returns>tab items with needed editting objects inside</returns>
        protected abstract TabItem[] getLocalEditorScreens();

        /// <summary>
        /// Returns observed logic machine.
        /// May throw exception if wrong seting has occured.
        /// </summary>
        /// <param name="episode">episode to save in</param>
        /// <returns>Logic machine</returns>
        public abstract MachineLogicWrapper returnMT(String episode);

        /// <summary>
        /// Returns observed machine graphic representation with logic inside.
        /// May throw exception if wrong seting has occured.
        /// </summary>
        /// <returns>graphic representation of machine to save</returns>
        public abstract IOGrafic returnGMT();

        /// <summary>
        /// Loads machine from given graphic representation and logic machine.
        /// </summary>
        /// <param name="graphic">graphic representation of machine</param>
        /// <param name="MT">Logic machine</param>
        public abstract void load(IOGrafic graphic, MachineLogicWrapper MT);
        #endregion

        #region UTILITY METHODS

        /// <summary>
        /// Creates header control element.
        /// </summary>
        /// <returns>presenter</returns>
        protected virtual TabItem createSaveTab()
        {
            //load new support element
            Grid content = new Grid();

            Button save = new Button();
            save.Content = "Save";
            save.Height = 23;
            save.Width = 75;
            save.HorizontalAlignment = HorizontalAlignment.Left;
            save.VerticalAlignment = VerticalAlignment.Top;
            save.Margin = new Thickness(200.0, 143, 0, 0);
            save.Click += saveAndExit;

            Button exit = new Button();
            exit.Content = "Exit";
            exit.Height = 23;
            exit.Width = 75;
            exit.HorizontalAlignment = HorizontalAlignment.Right;
            exit.VerticalAlignment = VerticalAlignment.Top;
            exit.Margin = new Thickness(0, 143, 200.0, 0);
            exit.Click += this.exit;

            content.Children.Add(save);
            content.Children.Add(exit);

            //return final product
            TabItem ret = new TabItem();
            ret.Header = "Exit";
            ret.Content = content;
            return ret;
        }

        /// <summary>
        /// Saves current machine.
        /// </summary>
        /// <param name="sender">button save</param>
        /// <param name="e">eventActions</param>
        protected void saveAndExit(Object sender, RoutedEventArgs e)
        {
            //save
            String savePath = save();

            //exit
            cleanUp();
            closer.saveEditor(savePath);
        }

        /// <summary>
        /// Exits the editor without saving the state.
        /// </summary>
        /// <param name="sender">object calling exit</param>
        /// <param name="e">eventActions</param>
        protected void exit(Object sender, RoutedEventArgs e)
        {
            //exit
            cleanUp();
            closer.closeEditor();
        }

        /// <summary>
        /// Saves the machine and all what belongs to it
        /// </summary>
        /// <returns>path where the machine was saved</returns>
        protected abstract String save();

        /// <summary>
        /// Called after tab editor has been loaded to set menu in position.
        /// </summary>
        /// <param name="sender">added tab control</param>
        /// <param name="e">event info</param>
        protected virtual void tabControlLoaded(Object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Cleans the memory on exit.
        /// </summary>
        public virtual void cleanUp()
        {
            foreach (IEditor editor in editorsOfAdditionalParts)
            {
                editor.cleanUp();
            }
        }
        #endregion

        /// <summary>
        /// Returns graphic presentation of machine for bigger machine in hirarchy.
        /// </summary>
        public Object Visual { get { return getVisual(); } }

        /// <summary>
        /// Method to override if specific graphic presentation is needed.
        /// Calls base machine otherwise.
        /// </summary>
        /// <returns>graphic presentation of machine for bigger machine in hirarchy</returns>
        protected virtual FrameworkElement getVisual()
        {
            if (baseMachine != null)
                return baseMachine.Visual as FrameworkElement;
            return null;
        }
    }
}
