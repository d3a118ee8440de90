/*
 * Builds the start screen of machine editing and starts the chosen editor. A single manager
 * instance lays out two clickable choices inside the given grid, "create new" and "load existing",
 * and each switches between two selection lists that share one highlight border; a back image
 * closes editing. Picking an entry clears the work area, passes the logic machine to the stored
 * graphic machine, finds the editor registered for its editing class and runs it; loading also
 * reads the saved edit and logic files into that editor. edit must run before any handler, because
 * handlers read the fields it sets, and create or load failures show a message and close editing
 * through the communicator.
 */
using EditorDefinition;
using GraphicIO;
using MachineDefinition;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WPFTools
{
    /// <summary>
    /// Derives from EditorManager and uses its static activeEditors table and pathToSaveMachines
    /// folder when starting editors.
    /// </summary>
    public class WPFEditorManager : EditorManager
    {
        /// <summary>
        /// Created on the first getInstance call and reused afterwards.
        /// </summary>
        private static WPFEditorManager instance;

        /// <summary>
        /// Graphic machine given to edit; addGraphic hands it the chosen logic machine, and its
        /// EditingClass then selects the editor in activeEditors.
        /// </summary>
        private IGraphicAbstractMachine graphic;
        private Grid workArea;
        /// <summary>
        /// Used to close editing on back, on failure, and by every editor that is started.
        /// </summary>
        private IAppEditorCommunicator communictor;
        /// <summary>
        /// The two selection lists built in edit; the show handlers keep one visible and one
        /// hidden, and each list's Tag holds the shared highlight border.
        /// </summary>
        private Grid makeNew, selectOld;

        /// <summary>
        /// Private so that instances come only from getInstance.
        /// </summary>
        private WPFEditorManager()
        {
        }

        /// <summary>
        /// Returns the same instance on each call, creating it on the first.
        /// </summary>
        public static WPFEditorManager getInstance()
        {
            if (instance == null)
            {
                instance = new WPFEditorManager();
            }
            return instance;
        }
        
        /// <summary>
        /// Starts editting process.
        /// </summary>
        /// <param name="allAbstractMachines">Specifivations of machines.</param>
        /// <param name="graphic">for editor returning.</param>
        /// <param name="machineTypes">for editting process</param>
        /// <param name="workArea">for displaying</param>
        /// <param name="communincator">to signal end</param>
        public void edit(Dictionary<Guid, IAbstractMachine> allAbstractMachines, IGraphicAbstractMachine graphic, Dictionary<Guid, IGraphicMachineType> machineTypes, Grid workArea, IAppEditorCommunicator communincator)
        {
            // Kept in fields because the click handlers run after edit has returned and need the
            // same graphic machine, grid and communicator.
            this.graphic = graphic;
            this.workArea = workArea;
            this.communictor = communincator;

            workArea.Background = Brushes.LightGoldenrodYellow;

            //main viewAndResizerContaining object.
            //Makes all content scalable according to window size.
            Viewbox mainViewBox = new Viewbox();
            // Fill scales the fixed 800x600 content to the work area's size, one scale per axis;
            // for example a 1600x900 area stretches it 2x across and 1.5x down.
            mainViewBox.Stretch = Stretch.Fill;
            workArea.Children.Add(mainViewBox);

            //main content holder
            Grid content = new Grid();
            // Fixed design size; every margin and offset below is in these units before scaling.
            content.Width = 800;
            content.Height = 600;
            mainViewBox.Child = content;

            //button to continue in editing new
            StackPanel makeNewBtn = new StackPanel();
            makeNewBtn.Orientation = Orientation.Vertical;
            makeNewBtn.HorizontalAlignment = HorizontalAlignment.Left;
            makeNewBtn.VerticalAlignment = VerticalAlignment.Top;
            makeNewBtn.Margin = new Thickness(10, 10, 0, 0);
            // The handler sits on the whole panel, so a click on either the icon or the label
            // switches to the new-machine list.
            makeNewBtn.MouseDown += showNewSelection;
            //
            //content
            Image makeNewImg = new Image();
            makeNewImg.Source = new BitmapImage(new Uri("pack://application:,,,/WPFTools;component/Resources/Desktop-icon.png"));
            makeNewImg.Height = 100;
            makeNewBtn.Children.Add(makeNewImg);
            //
            Label makeNewLabel = new Label();
            makeNewLabel.Content = "Create new machine";
            makeNewBtn.Children.Add(makeNewLabel);
            //
            content.Children.Add(makeNewBtn);

            //button to continue in loading old
            Border selectionBorder = new Border();
            // The right edge has no border, and margin 5 plus width 132 reaches x 137, overlapping
            // the content border that starts at 136, so the framed button looks joined to the list
            // beside it.
            selectionBorder.CornerRadius = new CornerRadius(5, 0, 0, 5);
            selectionBorder.Width = 132;
            // Height 140 matches the step between the two buttons (top margins 10 and 150), which
            // showLoadSelection uses to move this frame down onto the second button.
            selectionBorder.Height = 140;
            selectionBorder.HorizontalAlignment = HorizontalAlignment.Left;
            selectionBorder.VerticalAlignment = VerticalAlignment.Top;
            selectionBorder.Margin = new Thickness(5, 5, 0, 0);
            selectionBorder.BorderBrush = Brushes.CornflowerBlue;
            selectionBorder.BorderThickness = new Thickness(3, 3, 0, 3);
            content.Children.Add(selectionBorder);

            //content holder with border surrounding it
            Border contentBorder = new Border();
            // Left margin 136 leaves a column for the two choice buttons; the lists are shown in
            // this bordered area.
            contentBorder.Margin = new Thickness(136, 5, 5, 5);
            contentBorder.Background = Brushes.LightGoldenrodYellow;
            contentBorder.BorderBrush = Brushes.CornflowerBlue;
            contentBorder.BorderThickness = new Thickness(3);
            content.Children.Add(contentBorder);
            Grid selectionContainer = new Grid();
            contentBorder.Child = selectionContainer;

            //button to continue in loading old
            StackPanel makeOldBtn = new StackPanel();
            makeOldBtn.Orientation = Orientation.Vertical;
            makeOldBtn.HorizontalAlignment = HorizontalAlignment.Left;
            makeOldBtn.VerticalAlignment = VerticalAlignment.Top;
            // Top margin 150 is the first button's 10 plus the 140 frame height, one frame step
            // lower.
            makeOldBtn.Margin = new Thickness(10, 150, 0, 0);
            makeOldBtn.MouseDown += showLoadSelection;
            //
            //content
            Image makeOldImg = new Image();
            makeOldImg.Source = new BitmapImage(new Uri("pack://application:,,,/WPFTools;component/Resources/blue-folder-icon.png"));
            makeOldImg.Height = 100;
            makeOldBtn.Children.Add(makeOldImg);
            //
            Label makeOldLabel = new Label();
            makeOldLabel.Content = "Load existing machine";
            makeOldBtn.Children.Add(makeOldLabel);
            //
            content.Children.Add(makeOldBtn);

            //control button stop edditting
            Image stopBtn = new Image();
            stopBtn.Source = new BitmapImage(new Uri("pack://application:,,,/WPFTools;component/Resources/back-icon.png"));
            stopBtn.HorizontalAlignment = HorizontalAlignment.Left;
            stopBtn.VerticalAlignment = VerticalAlignment.Bottom;
            stopBtn.Margin = new Thickness(10, 0, 0, 5);
            stopBtn.Stretch = Stretch.Fill;
            stopBtn.Height = 40;
            stopBtn.Width = 60;
            // Uses the event overload of stopEditting, which closes editing through the
            // communicator.
            stopBtn.MouseDown += stopEditting;
            content.Children.Add(stopBtn);

            //selecting of new machine
            makeNew = makeSelectionForNew(allAbstractMachines);
            // The border is stored in Tag so showNewSelection can move it without another field.
            makeNew.Tag = selectionBorder;
            selectionContainer.Children.Add(makeNew);

            //selecting of loaded macine
            selectOld = makeSelectionForLoad(machineTypes);
            selectOld.Tag = selectionBorder;
            // Starts hidden, so the new-machine list is the one shown first, matching the frame's
            // start at the top button.
            selectOld.Visibility = Visibility.Hidden;
            selectionContainer.Children.Add(selectOld);
        }

        /// <summary>
        /// Makes for selection from the given type of machines.
        /// </summary>
        /// <param name="allAbstractMachines">all known machine types</param>
        /// <returns>made seklection support element for click</returns>
        private Grid makeSelectionForNew(Dictionary<Guid, IAbstractMachine> allAbstractMachines)
        {
            Grid ret = new Grid();

            //scrolling content holder
            ScrollViewer scrllr = new ScrollViewer();
            scrllr.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrllr.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ret.Children.Add(scrllr);
            Grid contentHolder = new Grid();
            scrllr.Content = contentHolder;

            //message
            Label label = new Label();
            label.FontFamily = new FontFamily("Buxton Sketch");
            label.FontSize = 45;
            label.Content = "Select type of machine to create";
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.VerticalAlignment = VerticalAlignment.Top;
            label.Margin = new Thickness(0, 15, 0, 0);
            contentHolder.Children.Add(label);

            // First row starts 80 units down, below the heading; each listed machine adds 50, so
            // three listed machines get top margins 80, 130 and 180.
            int offset = 80;
            foreach (Guid key in allAbstractMachines.Keys)
            {
                // Only self-sufficient machines are offered; others are skipped without advancing
                // the offset, so rows stay evenly spaced.
                if (allAbstractMachines[key].SelfSufficient)
                {
                    String name = allAbstractMachines[key].Name;
                    // A null or empty name falls back to the Guid text so no row is left without a
                    // label.
                    if (name == null || name.Equals(""))
                        name = key.ToString();

                    StackPanel panel = new StackPanel();
                    panel.VerticalAlignment = VerticalAlignment.Top;
                    panel.HorizontalAlignment = HorizontalAlignment.Left;
                    panel.Orientation = Orientation.Horizontal;
                    panel.Margin = new Thickness(10, offset, 0, 0);
                    // A transparent brush, unlike no background, makes the whole panel
                    // hit-testable, so clicks in the gaps between icon and label still raise
                    // MouseDown.
                    panel.Background = Brushes.Transparent;
                    // createNewMachine reads the machine back from this Tag.
                    panel.Tag = allAbstractMachines[key];
                    panel.MouseDown += createNewMachine;

                    //
                    Image img = new Image();
                    img.Height = 20;
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/WPFTools;component/Resources/bullet-blue-icon.png"));
                    img.VerticalAlignment = VerticalAlignment.Center;
                    img.HorizontalAlignment = HorizontalAlignment.Center;
                    img.Margin = new Thickness(10, 10, 0, 10);
                    panel.Children.Add(img);

                    //
                    Label textContent = new Label();
                    textContent.FontFamily = new FontFamily("Buxton Sketch");
                    textContent.FontSize = 30;
                    textContent.Content = name;
                    textContent.HorizontalAlignment = HorizontalAlignment.Center;
                    textContent.VerticalAlignment = VerticalAlignment.Center;
                    panel.Children.Add(textContent);

                    contentHolder.Children.Add(panel);

                    offset += 50;
                }
            }

            return ret;
        }

        /// <summary>
        /// Makes for selection from the given type of machines.
        /// </summary>
        /// <param name="machineTypes">already created machine types</param>
        /// <returns>made seklection support element for click</returns>
        private Grid makeSelectionForLoad(Dictionary<Guid, IGraphicMachineType> machineTypes)
        {
            Grid ret = new Grid();

            //scrolling content holder
            ScrollViewer scrllr = new ScrollViewer();
            scrllr.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrllr.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ret.Children.Add(scrllr);
            Grid contentHolder = new Grid();
            scrllr.Content = contentHolder;

            //message
            Label label = new Label();
            label.FontFamily = new FontFamily("Buxton Sketch");
            label.FontSize = 45;
            label.Content = "Select machine to edit";
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.VerticalAlignment = VerticalAlignment.Top;
            label.Margin = new Thickness(0, 15, 0, 0);
            contentHolder.Children.Add(label);

            // Rows start at 85 here, below the heading; the step per row depends on the image
            // height, see the offset update below.
            int offset = 85;
            foreach (Guid key in machineTypes.Keys)
            {
                // A null or empty name falls back to the Guid text, as in the new-machine list.
                String name = machineTypes[key].Name;
                if (name == null || name.Equals(""))
                    name = key.ToString();

                StackPanel panel = new StackPanel();
                panel.VerticalAlignment = VerticalAlignment.Top;
                panel.HorizontalAlignment = HorizontalAlignment.Left;
                panel.Orientation = Orientation.Horizontal;
                panel.Margin = new Thickness(10, offset, 0, 0);
                panel.Background = Brushes.Transparent;
                // loadMachine reads the graphic machine type back from this Tag.
                panel.Tag = machineTypes[key];
                panel.MouseDown += loadMachine;

                //graphic presentation
                FrameworkElement machineImg = machineTypes[key].GraphicRepresentation as FrameworkElement;
                if (machineImg == null)
                {
                    machineImg = new Image();
                    machineImg.Height = 60;
                    ((Image)machineImg).Source = new BitmapImage(new Uri("pack://application:,,,/WPFTools;component/Resources/Help-File-icon.png"));
                }
                machineImg.VerticalAlignment = VerticalAlignment.Center;
                machineImg.HorizontalAlignment = HorizontalAlignment.Center;
                machineImg.Margin = new Thickness(10, 10, 10, 10);
                //grohicRepresantation adjustment
                if (machineImg.Height > 60)
                {
                    double zoom = machineImg.Height / 60;
                    machineImg.Width = machineImg.Width / zoom;
                    machineImg.Height = machineImg.Height / zoom;
                }
                panel.Children.Add(machineImg);

                //name
                Label machineName = new Label();
                machineName.FontFamily = new FontFamily("Buxton Sketch");
                machineName.FontSize = 20;
                machineName.VerticalAlignment = VerticalAlignment.Center;
                machineName.Margin = new Thickness(0, 0, 0, 0);
                machineName.Content = name;
                panel.Children.Add(machineName);

                contentHolder.Children.Add(panel);

                // The next row starts below this one by the image height plus 20, at least 30; a
                // 60-high image moves the offset by 80.
                offset += (int)Math.Max(machineImg.Height + 20, 30);
            }

            return ret;
        }

        /// <summary>
        /// Shows selection for new.
        /// </summary>
        /// <param name="sender">Machine to add to region</param>
        /// <param name="e">event info</param>
        private void showNewSelection(Object sender, RoutedEventArgs e)
        {
            // Shows the new-machine list and moves the shared frame back to the top button.
            makeNew.Visibility = Visibility.Visible;
            selectOld.Visibility = Visibility.Hidden;
            Border border = makeNew.Tag as Border;
            border.Margin = new Thickness(5, 5, 0, 0);
        }

        /// <summary>
        /// Shows selection for load.
        /// </summary>
        /// <param name="sender">Machine to add to region</param>
        /// <param name="e">event info</param>
        private void showLoadSelection(Object sender, RoutedEventArgs e)
        {
            makeNew.Visibility = Visibility.Hidden;
            selectOld.Visibility = Visibility.Visible;
            Border border = selectOld.Tag as Border;
            // Moves the frame down by 140, one button step, so it surrounds the load button.
            border.Margin = new Thickness(5, 5 + 140, 0, 0);
        }

        /// <summary>
        /// Processes user selection.
        /// </summary>
        /// <param name="sender">selected machine</param>
        /// <param name="e">event info</param>
        private void createNewMachine(Object sender, RoutedEventArgs e)
        {
            try
            {
                // The area is cleared before the editor is found, so if any later step throws, the
                // catch below closes editing rather than leaving a half-built screen in use.
                workArea.Children.Clear();

                StackPanel panel = (StackPanel)sender;
                // The Tag was set to the machine when the list was built.
                IAbstractMachine logicMachine = (IAbstractMachine)panel.Tag;

                //graphic machine
                addGraphic(logicMachine);

                //actual machine
                workArea.Cursor = Cursors.Wait;
                // The editor comes from activeEditors keyed by the graphic machine's EditingClass;
                // a missing key throws and is handled by the catch below.
                IEditor editor = EditorManager.activeEditors[graphic.EditingClass].loadEditor(graphic);
                // The editor builds its screens into the same grid, with the shared save folder
                // and the communicator it must call to finish.
                editor.run(workArea, EditorManager.pathToSaveMachines, communictor);
                workArea.Cursor = Cursors.Arrow;
            }
            catch
            {
                MessageBox.Show("Unable to run editor.");
                // Any failure while starting, including a missing editor, ends editing through the
                // communicator.
                stopEditting();
            }
        }

        /// <summary>
        /// Processes user selection.
        /// </summary>
        /// <param name="sender">Selected machine</param>
        /// <param name="e">event info</param>
        private void loadMachine(Object sender, RoutedEventArgs e)
        {
            StackPanel panel = (StackPanel)sender;
            IGraphicMachineType gMachineType = (IGraphicMachineType)panel.Tag;

            //is it right password?
            if (gMachineType.Password != null && !gMachineType.Password.Equals(String.Empty))
            {
                if (!isPasswordOk(gMachineType.Password))
                {
                    return;
                }
            }

            try
            {
                workArea.Children.Clear();

                IMachineType machine = gMachineType.LogicPart;
                // The type's parent abstract machine is given to the graphic machine, the same
                // path used when creating a new machine.
                IAbstractMachine logicMachine = machine.Parent;

                //graphic machine
                addGraphic(logicMachine);

                //actual machine
                workArea.Cursor = Cursors.Wait;
                IEditor editor = EditorManager.activeEditors[graphic.EditingClass].loadEditor(graphic);

                //editor initialization
                editor.run(workArea, EditorManager.pathToSaveMachines, communictor);

                //load machine psecs
                if (Directory.Exists(pathToSaveMachines))
                {
                    // Files are searched in the folder save path, episode, then ID, by the names
                    // ID.edit and ID.logic; for episode E1 and ID M7 that is E1\M7\M7.edit. A
                    // missing folder or file throws here and reaches the catch below.
                    String editPath = Directory.GetFiles(pathToSaveMachines + "\\" + machine.Episode + "\\" + machine.ID, machine.ID + ".edit")[0];
                    String logicPath = Directory.GetFiles(pathToSaveMachines + "\\" + machine.Episode + "\\" + machine.ID, machine.ID + ".logic")[0];

                    IOGrafic gMachine = MachineFileBinder.loadEdit(editPath);
                    MachineLogicWrapper tMachine;
                    // The finally block closes the stream even when deserialization throws.
                    Stream stream = new FileStream(logicPath, FileMode.Open);
                    // The MachineFileBinder instance is set as the formatter's binder, which
                    // chooses the types used while reading the logic file.
                    IFormatter formatter = new BinaryFormatter { Binder = new MachineFileBinder() };
                    try
                    {
                        // as yields null when the stored object is not a MachineLogicWrapper, and
                        // that null is what gets passed to load.
                        tMachine = formatter.Deserialize(stream) as MachineLogicWrapper;
                    }
                    finally
                    {
                        stream.Close();
                    }

                    editor.load(gMachine, tMachine);
                }
                // The cursor is reset here on the success path; the catch block ends editing
                // instead.
                workArea.Cursor = Cursors.Arrow;
            }
            catch
            {
                MessageBox.Show("Unable to load selected machine.");
                stopEditting();
            }
        }

        /// <summary>
        /// Asks for password.
        /// </summary>
        /// <param name="password">password to check for</param>
        /// <returns>decision whether user has enetered a right password</returns>
        private Boolean isPasswordOk(String password)
        {
            return isPasswordOk(password, false);
        }

        /// <summary>
        /// Pop up window to as user to input password.
        /// </summary>
        /// <param name="password">password to check for</param>
        /// <param name="wrongPasswordSet">tells whether was wrong aktually entered</param>
        /// <returns>decision whether user has enetered a right password</returns>
        private Boolean isPasswordOk(String password, Boolean wrongPasswordSet)
        {
            // Dialog height; grows to 150 when the wrong-password label is added.
            int height = 140;

            Window passwordWindow = new Window();
            Grid content = new Grid();
            content.Background = Brushes.Cornsilk;

            //message
            Label label = new Label();
            label.Content = "This machine it locked by password. \nPlease write the password or choose another one.";
            label.VerticalAlignment = VerticalAlignment.Top;
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.Margin = new Thickness(0, 5, 0, 0);
            content.Children.Add(label);

            //password input
            PasswordBox pb = new PasswordBox();
            pb.PasswordChar = '*';
            pb.VerticalAlignment = VerticalAlignment.Top;
            pb.HorizontalAlignment = HorizontalAlignment.Center;
            pb.Margin = new Thickness(20, 48, 20, 0);
            pb.Width = 90;
            content.Children.Add(pb);

            //wrnoag password indicator
            if (wrongPasswordSet)
            {
                Label wrongPasswordLabel = new Label();
                wrongPasswordLabel.Foreground = Brushes.Red;
                wrongPasswordLabel.Content = "WRONG PASSWORD";
                wrongPasswordLabel.VerticalAlignment = VerticalAlignment.Top;
                wrongPasswordLabel.HorizontalAlignment = HorizontalAlignment.Center;
                // Top margin 63 puts the warning just under the password box, which sits at 48.
                wrongPasswordLabel.Margin = new Thickness(0, 63, 0, 0);
                content.Children.Add(wrongPasswordLabel);

                height = 150;
            }

            //back button
            Image backBtn = new Image();
            backBtn.Source = new BitmapImage(new Uri("pack://application:,,,/WPFTools;component/Resources/Stock-Index-Down-icon.png"));
            backBtn.Stretch = Stretch.Fill;
            backBtn.VerticalAlignment = VerticalAlignment.Bottom;
            backBtn.HorizontalAlignment = HorizontalAlignment.Left;
            backBtn.Width = 30;
            backBtn.Height = 30;
            backBtn.Margin = new Thickness(5, 0, 0, 5);
            // Rotation of 90 degrees about 15,15, the centre of the 30x30 image, turns the icon in
            // place.
            backBtn.RenderTransform = new RotateTransform(90, 15, 15);
            // Tag links the button to its window so the shared cancel handler can close the right
            // dialog.
            backBtn.Tag = passwordWindow;
            // MouseUp is used because Image has no Click event.
            backBtn.MouseUp += cancelPassword;
            content.Children.Add(backBtn);

            //ok button
            Button ok = new Button();
            ok.Content = "ok";
            ok.VerticalAlignment = VerticalAlignment.Bottom;
            ok.HorizontalAlignment = HorizontalAlignment.Center;
            ok.Width = 40;
            ok.Height = 30;
            ok.Margin = new Thickness(0, 0, 0, 5);
            ok.Tag = passwordWindow;
            ok.Click += acceptPassword;
            content.Children.Add(ok);

            //show dialog
            passwordWindow.Content = content;

            // Owned by the main window and centred over it, so the dialog opens on top of the
            // editor.
            passwordWindow.Owner = Application.Current.MainWindow;
            passwordWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            passwordWindow.ResizeMode = ResizeMode.NoResize;
            passwordWindow.Width = 240;
            passwordWindow.Height = height;

            // ShowDialog blocks until the window closes; ok sets true, back sets false, and
            // closing from the title bar also returns false.
            Nullable<Boolean> result = passwordWindow.ShowDialog();
            if (result != null && (Boolean)result == true)
            {
                // A wrong entry opens a fresh dialog with the warning through recursion; each
                // retry adds a call level until the right password or a cancel ends it.
                if (pb.Password.Equals(password))
                {
                    return true;
                }
                else
                {
                    return isPasswordOk(password, true);
                }
            }
            else
            {
                // Cancel or close gives false, and loadMachine then returns without changing
                // anything.
                return false;
            }
        }

        /// <summary>
        /// Processes request.
        /// </summary>
        /// <param name="sender">control ok button</param>
        /// <param name="e">event info</param>
        private void acceptPassword(object sender, RoutedEventArgs e)
        {
            // The window comes from the ok button's Tag, set when the dialog was built.
            Window window = (Window)((FrameworkElement)sender).Tag;
            window.DialogResult = true;
            window.Close();
        }

        /// <summary>
        /// Processes request.
        /// </summary>
        /// <param name="sender">control back button</param>
        /// <param name="e">event info</param>
        private void cancelPassword(object sender, RoutedEventArgs e)
        {
            // The window comes from the back image's Tag; false makes ShowDialog return false.
            Window window = (Window)((FrameworkElement)sender).Tag;
            window.DialogResult = false;
            window.Close();
        }

        /// <summary>
        /// Stops the edititng.
        /// </summary>
        private void stopEditting()
        {
            // Overload for code paths that have no event, such as the failure handlers.
            stopEditting(null, null);
        }

        /// <summary>
        /// Stops the edititng.
        /// </summary>
        /// <param name="sender">startButton</param>
        /// <param name="e">event info</param>
        private void stopEditting(Object sender, RoutedEventArgs e)
        {
            // Uses the communicator stored in edit; the application closes the editing screen.
            communictor.closeEditor();
        }

        /// <summary>
        /// Makes abstract graphic machine from logic machine.
        /// </summary>
        /// <param name="logicToEdit">logic machine</param>
        private void addGraphic(IAbstractMachine logicToEdit)
        {
            // Passes the chosen logic machine to the one graphic object stored in edit; its
            // EditingClass is read right after this call to pick the editor.
            graphic.setAdditionalPart(logicToEdit);
        }
    }
}
