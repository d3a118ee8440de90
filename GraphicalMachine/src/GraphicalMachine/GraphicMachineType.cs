/*
 * Pairs a machine's graphic pattern, loaded from a file, with its logic part and handles taking
 * machines from the menu. use puts an InfoBox with the available count into a GameGrid's menu.
 * Pressing the box starts a drag in which a new GraphicMachine rides on a carrier canvas under the
 * cursor; releasing places it or discards it and adjusts the count. Conditions from removed or
 * picked-up machines wait on a stack for the next placed machine. join must supply the logic part
 * before use, drags or addMachineToGame, since each calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GameDefinition;
using MachineDefinition;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using LevelDefinition;
using System.Windows.Controls.Primitives;
using GraphicalMachine;
using System.Windows.Input;
using Condition = LevelDefinition.Condition;

namespace GraphicalMachine
{
    class GraphicMachineType : IGraphicMachineType
    {
        #region members

        /// <summary>
        /// Logicka cast stroje ze ktere se instace new logic stroje.
        /// </summary>
        private IMachineType logicPart;

        /// <summary>
        /// Menu entry showing the shrunken visual and the remaining count; the count rises when a
        /// machine returns and falls when one is placed.
        /// </summary>
        InfoBox GMTVisual;
        GraficMachinePattern graphicMachinePattern;

        /// <summary>
        /// Temporary canvas holding the dragged visual; it is added to the GameGrid for the drag
        /// and emptied on release.
        /// </summary>
        Canvas carrier;

        /// <summary>
        /// Machine being dragged; it is set on grab and reset to null at the end of
        /// placeMachineType.
        /// </summary>
        GraphicMachine futureMachine;

        Thickness startPosition;

        /// <summary>
        /// Conditions waiting for the next placed machines; placeMachineType takes them last in,
        /// first out.
        /// </summary>
        List<Condition> conditionToSet = new List<Condition>();

        /// <summary>
        /// Offset of the grab point from the carrier's top-left corner, held constant during one
        /// drag so the visual stays fixed relative to the cursor.
        /// </summary>
        Point carrierShift = new Point();
        #endregion //members

        #region constructor

        /// <summary>
        /// konstruktor 
        /// </summary>
        /// <param name="path">Cesta k popisu grafickeho vzoru stroje.</param>
       internal GraphicMachineType(string path)
        {
            // The logic part and screen start empty; join and use supply them later.
            logicPart = null;
            gameScreen = null;
            carrier = new Canvas();
            carrier.VerticalAlignment = VerticalAlignment.Top;
            carrier.HorizontalAlignment= HorizontalAlignment.Left;
            carrier.Margin = new Thickness(0);
            graphicMachinePattern = new GraficMachinePattern(path);
            FrameworkElement fe = graphicMachinePattern.createVisual(0);
            Point machineSizes = new Point(fe.Width, fe.Height);
            // The unshrunk size is passed to the InfoBox, while the visual is scaled to at most 80
            // wide; for example, 200 by 100 gives ratio 2.5 and becomes 80 by 40.
            if (fe.Width > 80) 
            {
                double ratio = fe.Width / 80;
                fe.Width /= ratio;
                fe.Height /= ratio;
            }
            GMTVisual = new InfoBox(fe,0, machineSizes);
        }
        #endregion //constructor


        #region methods
        /// <summary>
        /// Metoda, ktera specifikuje vypis dostupnych stroju a jejich mnozstvi v uloze.
        /// pri prvnim zavolani si pamatuje, kam se ma do grafickeho rozhrani umistit a
        /// zvysuje jen pocet v pripade, ze potom info pridavat do stejnychn layoutu. 
        /// Za jinych pripadu muze tuto informaci zrusit.
        /// </summary>
        /// <param name="gameScreen">Oblast, kde se bude infobox umistovat</param>
        /// <param name="amount">pocet vyskitu</param>
        internal void use(GameGrid gameScreen, float amount)
        {
            // A null screen is ignored.
            if (gameScreen == null)
                return;
            // pokud je dostupny v prve uloze
            if (this.gameScreen == null)
            {
                // On first use the logic part is started, the box is added to the menu and its
                // mouse handler attached, making the type selectable.
                logicPart.startUsing();
                GMTVisual.setCount(amount);
                this.gameScreen = gameScreen;
                this.gameScreen.menu.Children.Add(GMTVisual);
                startPosition = GMTVisual.Visual.Margin;
                GMTVisual.Visual.MouseDown += catchMachineType;
                
            }
            // pokud se opakuje
            else if (this.gameScreen.Equals(gameScreen))
                GMTVisual.setCount(GMTVisual.Count + amount);
            //pokud se zmenil arch
            else
            {
                // A different screen first detaches fully from the old one, then the recursive
                // call takes the first-use branch.
                stopUsing();
                use(gameScreen, amount);   
            }
            
        }

        /// <summary>
        /// Metoda, ktera obslohuje moznost nastaveni, ze dany stroj se neda pouzivat.
        /// Odebira se ze seznamu moznych stroju a prestane se pouzivat jeho logicka cast.
        /// </summary>
        internal void stopUsing()
        {
            // Does nothing when the type is not in use, so a second call has no effect.
            if (gameScreen != null)
            {
                logicPart.stopUsing();

                gameScreen.menu.Children.Remove(GMTVisual);
                gameScreen = null;
                GMTVisual.Visual.MouseDown -= catchMachineType;
            }
        }

        public void addMachineToGame(Game game,System.Windows.Point position, int scaleX,int scaleY, double rotation,System.Windows.Point forceToAply)
        {
            // The WPF point is converted to an XNA vector for the machine constructor; the new
            // GraphicMachine receives this type and the game and is not kept here.
            Vector2 forceParameter = new Vector2((float)forceToAply.X, (float)forceToAply.Y);
            new GraphicMachine(this, logicPart.createInstance(),game ,position,scaleX,scaleY,rotation,forceParameter);
        }

        internal void addMachineToGame(System.Windows.Point position,Condition machineCondition, Boolean isLoscked,int scaleX,int scaleY)
        { 
            // Rebuilds a saved machine. The game is read from gameScreen, so use must have run;
            // the saved condition is applied after construction.
            GraphicMachine grm = new GraphicMachine(this, logicPart.createInstance(), gameScreen.game, position, isLoscked,true ,scaleX,scaleY);
            grm.setCondition(machineCondition);
        }

        internal void machineWasRemoved(GraphicMachine removedMachine)
        {
            GMTVisual.incCount();
            
            // Only in non-editable games, and only conditions other than None, are kept for the
            // next placed machine.
            if ((!gameScreen.game.IsEditable)&&(!ConditionsKind.None.Equals(removedMachine.getCondition().TypeOfCondition)))
            {
                conditionToSet.Add(removedMachine.getCondition());
            }
        }

        internal bool isVisibleInMenu()
        {
            return ((graphicMachinePattern.HasAllComponents) && (graphicMachinePattern.GraficPart.IsVisibleAtStart));
        }

        internal bool isPossibleToWin()
        {
            // True when no copies remain in the menu or no conditions are pending. For example,
            // count 0 with two pending is true, while count 2 with one pending is false.
            return ((GMTVisual.Count <= 0) || (conditionToSet.Count == 0));
        }

        internal void addConditionForUnlocked(Condition[] conditions)
        {
            // Replaces the pending list with a copy of the array rather than appending to it.
            this.conditionToSet = new List<Condition>( conditions);
        }

        internal Point getShapeCenter()
        {
            return graphicMachinePattern.Shape.getShapeCenter();
        }

        internal Point getShapeFinalSize()
        {
            return graphicMachinePattern.Shape.getFinalSize();
        }

        internal int getWeight()
        {
            return graphicMachinePattern.GraficPart.Weight;
        }

        internal GraficMachinePattern GraphicMachinePattern
        {
            get { return graphicMachinePattern; }
        }

        internal bool isReadyToUse()
        {
            return graphicMachinePattern.HasAllComponents;
        }

        public void recatchMachineType(GraphicMachine catchedMachine,MouseEventArgs e,Point shift)
        {
            // Picking up a placed machine returns its copy to the menu and its condition to the
            // stack, because a successful drop in placeMachineType takes both again.
            GMTVisual.incCount();
            futureMachine = catchedMachine;

            if ((!gameScreen.game.IsEditable) && (!ConditionsKind.None.Equals(futureMachine.getCondition().TypeOfCondition)))
            {
                conditionToSet.Add(futureMachine.getCondition());
            }
            // The caller's shift is used as given, so the grab point stays where the user pressed
            // on the machine.
            carrierShift = shift; 
            futureMachine.Visual.setParent(carrier);
            futureMachine.Visual.initPosition();
            movingMachineType(catchedMachine,e);
            carrier.Width = futureMachine.Visual.Width;
            carrier.Height = futureMachine.Visual.Height;
            // Same drag setup as catchMachineType: the carrier goes onto the screen and the move
            // and release handlers are hooked.
            gameScreen.Children.Add(carrier);
            gameScreen.MouseMove += movingMachineType;
            gameScreen.MouseUp += placeMachineType;
            
            
        }
        /// <summary>
        /// Uchopi katalogovy strojek a zacne jej presouvat spolu s kurzorem.
        /// </summary>
        /// <param name="sender">Kdo je odesilatel zpravy, v tomto pripade jen doplnkova informace.</param>
        /// <param name="e">Informace o udalosti.</param>
        private void catchMachineType(object sender, MouseButtonEventArgs e)
        {
            
            // The grab point is measured inside the menu box, plus the element shift for a
            // ThreeFrameworkElementsInOne visual, so the carrier keeps that offset from the
            // cursor.
            Point mouseInBox = e.GetPosition(GMTVisual.Visual);
            Point visualShift = new Point(0, 0);
            if (GMTVisual.Visual is ThreeFrameworkElementsInOne)
                visualShift = (GMTVisual.Visual as ThreeFrameworkElementsInOne).ElementsShift;
            
            carrierShift.X = mouseInBox.X+ visualShift.X;
            carrierShift.Y = mouseInBox.Y+visualShift.Y;

            
            

            // A machine with its own new logic instance is created immediately at the mouse
            // position and removed again if the drop fails.
            futureMachine = new GraphicMachine(this, logicPart.createInstance(), gameScreen.game, e.GetPosition(gameScreen.game),false,false,1,1);
            futureMachine.Visual.HorizontalAlignment = HorizontalAlignment.Left;
            futureMachine.Visual.VerticalAlignment = VerticalAlignment.Top;
            futureMachine.Visual.setParent(carrier);
            // Called once directly so the carrier is positioned before the first real mouse move.
            movingMachineType(sender, e);
            carrier.Width = futureMachine.Visual.Width;
            carrier.Height = futureMachine.Visual.Height;
            gameScreen.Children.Add(carrier);
            gameScreen.MouseMove += movingMachineType;
            gameScreen.MouseUp += placeMachineType;
        }

        /// <summary>
        /// obsluha pohybu strojku.
        /// </summary>
        /// <param name="sender">Kdo je odesilatel zpravy, v tomto pripade jen doplnkova informace.</param>
        /// <param name="e">Informace o udalosti.</param>
        private void movingMachineType(object sender, MouseEventArgs e)
        {
            // Places the carrier so the grab point stays under the cursor; for example, the mouse
            // at 300,200 with shift 20,10 gives margin 280,190.
            carrier.Margin = new Thickness(
                e.GetPosition(this.gameScreen).X - carrierShift.X,
                e.GetPosition(this.gameScreen).Y - carrierShift.Y,
                0, 0);

            double mouseX = e.GetPosition(gameScreen.game).X;
            double mouseY = e.GetPosition(gameScreen.game).Y;

            // The same top-left corner in game coordinates becomes the element's centre and is
            // written into the physics body, so canBePlaced tests the current spot.
            Point newVisualPosition = futureMachine.Visual.getElementCenterPosition(new Point(mouseX - carrierShift.X,mouseY-carrierShift.Y));
            

            futureMachine.bodyUpdate(new Vector2((float)newVisualPosition.X,(float)newVisualPosition.Y));
            // The cursor shows whether a drop here would succeed; placeMachineType repeats the
            // same two checks.
            if (isInGameScreen(e) && futureMachine.canBePlaced())
                gameScreen.Cursor = Cursors.Arrow;
            else
                gameScreen.Cursor = Cursors.No;
            
        }

        /// <summary>
        /// Umisti novy strojek na danou pozici.
        /// </summary>
        /// <param name="sender">Kdo je odesilatel zpravy, v tomto pripade jen doplnkova informace.</param>
        /// <param name="e">Informace o udalosti.</param>
        private void placeMachineType(object sender, MouseEventArgs e)
        {
            // Evaluated before the carrier is removed, because the check reads the mouse position
            // relative to the carrier.
            bool isPossible = isInGameScreen(e);
            
            // Handlers are removed first so this drag ends whatever the outcome.
            gameScreen.MouseUp -= placeMachineType;
            gameScreen.MouseMove -=movingMachineType;

            
            futureMachine.Visual.unsetParent();
            gameScreen.Children.Remove(carrier);
            carrier.Children.Clear();
            carrier.Margin = new Thickness(0);
           
           
           
            if ((isPossible) &&(futureMachine.canBePlaced()))
            {
                futureMachine.placeMachine();
                // On success the most recently added pending condition is taken, and the menu
                // count drops by one.
                if (conditionToSet.Count > 0)
                {
                    int lastIndex = conditionToSet.Count - 1;
                    futureMachine.setCondition(conditionToSet[lastIndex]);
                    conditionToSet.RemoveAt(lastIndex);
                }
                GMTVisual.decCount();
            }
            else
                futureMachine.removeFromGame();
            
            futureMachine = null;
            gameScreen.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Metoda vyhodnocujici, jestli je kurzor na pozici grafickeho archu.
        /// </summary>
        /// <param name="e">Informace o udalosti.</param>
        /// <returns>Je kurzor na plose.</returns>
        private bool isInGameScreen(MouseEventArgs e)
        {
           
            // Without a menu visual there is no size to test, so the drop is refused.
            if ((GMTVisual == null)||(GMTVisual.Visual == null))
                return false;
            Point visualShift = new Point(0, 0);
            if (GMTVisual.Visual is ThreeFrameworkElementsInOne)
                visualShift = (GMTVisual.Visual as ThreeFrameworkElementsInOne).ElementsShift;
            // The body position minus the visual's top-left corner gives the point about which a
            // mirrored axis is reflected.
            Point visualPosition = futureMachine.Visual.getPosition(futureMachine.BodyPosition);
            Point position = getUnscaledMousePosition(e.GetPosition(carrier), 
                new Point( futureMachine.BodyPosition.X-visualPosition.X,futureMachine.BodyPosition.Y - visualPosition.Y),
                futureMachine.ScaleX == -1, futureMachine.ScaleY == -1);
            // Distances from the grab point to the box's left/top and right/bottom edges, using
            // the menu visual's full size; for example, width 100 grabbed at x 30 gives 30 and 70.
            Point leftTopMargin = new Point(position.X - visualShift.X, position.Y - visualShift.Y);
            Point rightBottomMargin = new Point(GMTVisual.VisualWidth - (position.X - visualShift.X), 
                GMTVisual.VisualHeight - (position.Y - visualShift.Y));

        
            // On a mirrored axis the grab point lies on the other side of the box, so the two
            // distances swap.
            if (futureMachine.ScaleX == -1)
            {
                double temp = leftTopMargin.X;
                leftTopMargin.X = rightBottomMargin.X;
                rightBottomMargin.X = temp;
            }

            if (futureMachine.ScaleY == -1)
            {
                double temp = leftTopMargin.Y;
                leftTopMargin.Y = rightBottomMargin.Y;
                rightBottomMargin.Y = temp;
            }

            Point mouseInGameScreen = e.GetPosition(gameScreen.game);
             
            // The whole box must lie strictly inside the game. With the 30/70 split, mouse x 50
            // and game width 400, the checks 20 > 0 and 120 < 400 both pass.
            return ((mouseInGameScreen.X - leftTopMargin.X > 0)&&
                (mouseInGameScreen.X+rightBottomMargin.X < gameScreen.game.ActualWidth)&&
                (mouseInGameScreen.Y - leftTopMargin.Y > 0)&&
                (mouseInGameScreen.Y+rightBottomMargin.Y < gameScreen.game.ActualHeight));
           


        }

        /// <summary>
        /// Reflects each flagged coordinate about the body's coordinate b, turning x into 2b − x;
        /// for example, x 30 with b 50 gives 70. Unflagged coordinates pass through unchanged.
        /// </summary>
        private Point getUnscaledMousePosition(Point mousePosition, Point bodyPosition, bool scaledX, bool scaledY)
        {
            Point mousePositionUnscaled = mousePosition;
            if (scaledX)
            {
                double Distance = mousePosition.X - bodyPosition.X;
                mousePositionUnscaled.X = mousePositionUnscaled.X - 2 * Distance;
            }
            if (scaledY)
            {
                double Distance = mousePosition.Y - bodyPosition.Y;
                mousePositionUnscaled.Y = mousePositionUnscaled.Y - 2 * Distance;
            }
            return mousePositionUnscaled;
        }

        #endregion //methods

        #region IGraphicAbstractMachine Members

        public string Name
        {
            get { return graphicMachinePattern.GraficPart.Name; }
        }

        public string Password
        {
            get { return graphicMachinePattern.GraficPart.Password; }
        }
        
        public string Description
        {
            get { return graphicMachinePattern.GraficPart.Description; }
        }

        #endregion //properties
        #region IGraphicMachineType Members

        #region Members

        GameGrid gameScreen;
        #endregion //Members
        public object GraphicRepresentation
        {
            // Each read calls createVisual(0) on the pattern rather than returning the menu's
            // GMTVisual.
            get { return graphicMachinePattern.createVisual(0); }
        }

        public Guid getID()
        {
            // Needs join to have run, since the id comes from the logic part.
            return logicPart.ID;
        }

        public void join(IMachineType logicPart)
        {
            // Must be called before use, the drag methods and addMachineToGame, which all call the
            // logic part.
            this.logicPart = logicPart;
        }

        public IMachineType LogicPart
        {
            get { return logicPart; }
        }
        #endregion //IGraphicMachineType Members
    }
}
