/*
 * Couples one machine's program logic to a Farseer physics body and to a set of WPF visuals on the
 * game canvas. A machine is in one of two states. While dragged, it is a dynamic sensor body with
 * gravity turned off, and it counts overlapping fixtures in canBePlacedCounter. Once placed, it
 * has its real body type, collisions on, and mouse and hover handlers attached; placeMachine and
 * recatch switch between the two states. During play, logicBeforeUpdate, logicalUpdate and update
 * pass control to the logic part's matching hooks, and contact callbacks feed touches to it.
 * Physics coordinates are pixel coordinates divided by ten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MachineDefinition;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Common;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using GeneralTools;
using GraphicIO;
using GameDefinition;
using System.Windows.Media.Effects;
using System.ComponentModel;
using Shape=System.Windows.Shapes.Shape;
using Path=System.Windows.Shapes.Path;
using Condition=LevelDefinition.Condition;



using LevelDefinition;

namespace GraphicalMachine
{
	/// <summary>
	/// Implements IGraphicMachine. It owns one physics body, and it may also own an optional
	/// position sensor body and an optional push body, all created in the game's world.
	/// removeFromGame takes every one of them out of the world.
	/// </summary>
	class GraphicMachine:
		IGraphicMachine
	{
		/// <summary>
		/// Setting the lock also re-syncs the mouse-down handler and the editor warning, so lock
		/// changes made through this property never leave stale handlers behind.
		/// </summary>
		public bool IsLocked
		{
			get
			{
				return isLocked.Value;
			}
			set
			{
				isLocked.Value=value;
				// The handler is removed before it is added, so repeated sets never attach recatch
				// twice; a locked machine outside the editor cannot be picked up.
				if (!isLocked.Value || game.IsEditable)
				{
					visual[selectedVisual].unsetMouseDownEvent(recatch);
					visual[selectedVisual].setMouseDownEvent(recatch);
				}
				else
				{
					visual[selectedVisual].unsetMouseDownEvent(recatch);
				}
				// In the editor, an unlocked machine that carries a goal condition shows a warning
				// icon without adding a game note; in every other case, any existing icon is
				// removed.
				if (game.IsEditable && !IsLocked && !machineCondition.TypeOfCondition.Equals(ConditionsKind.None))
				{
					reportError("Please make sure that all unlocked machines has same condition. \nOtherwise you will not be able to distinguish what condition has which machine.",false);
				}
				else
				{
					closeError();
				}
			}
		}
		/// <summary>
		/// Wrapped in a NotifyingObject so that the bindings built in showOptions can watch Value
		/// and redraw the border, icon and menu header whenever the lock flips.
		/// </summary>
		NotifyingObject<bool> isLocked=new NotifyingObject<bool>(false);
		/// <summary>
		/// Program side of the machine; most game events are forwarded to it, and it calls back
		/// into the public methods below.
		/// </summary>
		IMachine logicPart;
		Game game;
		/// <summary>
		/// The condition in force, read by allConditionsFulfilled; selectedCondition is the copy
		/// that the goal dialog edits.
		/// </summary>
		Condition machineCondition=new Condition();
		GraphicMachineType parent;
		/// <summary>
		/// One visual per picture of the machine pattern; only visual[selectedVisual] is ever
		/// parented to the game canvas.
		/// </summary>
		ThreeFrameworkElementsAsOne[] visual;
		uint selectedVisual;
		/// <summary>
		/// scaleX and scaleY are 1 or -1; -1 means the machine is mirrored on that axis, and flipX
		/// and flipY toggle them.
		/// </summary>
		int scaleX=1;
		int scaleY=1;
		/// <summary>
		/// Physics body of the machine; its position is in pixels divided by ten.
		/// </summary>
		FarseerPhysics.Dynamics.Body body;
		/// <summary>
		/// Number of counted overlaps while dragging; zero means the machine may be dropped here.
		/// </summary>
		int canBePlacedCounter;
		/// <summary>
		/// Fixture pairs counted into canBePlacedCounter, kept so that a separation only decrements
		/// for a contact that was actually counted.
		/// </summary>
		List<Tuple<Fixture,Fixture>> countedContacts=new List<Tuple<Fixture,Fixture>>();
		/// <summary>
		/// Body type taken from the pattern; the body itself is forced to Dynamic while dragging,
		/// so this field remembers what to restore on placement.
		/// </summary>
		FarseerPhysics.Dynamics.BodyType realType;
		Condition selectedCondition=new Condition();
		Window goalSetting;
		/// <summary>
		/// positionCondition and startPosition hold the rubber-band rectangle and its anchor point
		/// while the user draws a position goal.
		/// </summary>
		Rectangle positionCondition;
		Point startPosition;
		/// <summary>
		/// Static body with a sensor rectangle fixture, present only while the condition is
		/// Position.
		/// </summary>
		FarseerPhysics.Dynamics.Body sensor;
		Image errorImage;
		/// <summary>
		/// Count of current overlaps between this body and the sensor; the Position goal is met
		/// while it is above zero.
		/// </summary>
		int collidesWithSensor;
		/// <summary>
		/// Cleared at the start of each logicBeforeUpdate and set by bodyAfterCollision when a
		/// contact touches the machine's bottom side.
		/// </summary>
		bool isOnGround;
		/// <summary>
		/// Mass the fixtures produce divided by the start density; used to scale the per-tick
		/// upward impulse.
		/// </summary>
		float volume;
		/// <summary>
		/// Set by secondPhaseStarted so that the first logicBeforeUpdate afterwards skips the
		/// impulse.
		/// </summary>
		bool first;
		/// <summary>
		/// A cloned body that shoves other dynamic bodies during a push; pushForce is what remains,
		/// and pushCountDown is the amount subtracted from it per update.
		/// </summary>
		FarseerPhysics.Dynamics.Body pushBody;
		Vector2 pushForce;
		Vector2 pushCountDown;

		internal GraphicMachineType Parent
		{
			get
			{
				return parent;
			}
		}

		public ThreeFrameworkElementsAsOne Visual
		{
			get { return visual[selectedVisual]; }
		}

		public Point BodyPosition
		{
			get
			{
				// Converts physics units back to pixels, so a body at (3.5, 2) reports (35, 20).
				return new Point(body.Position.X*10,body.Position.Y*10);
			}
		}

		public int ScaleX
		{
			get
			{
				return scaleX;
			}
		}

		public int ScaleY
		{
			get
			{
				return scaleY;
			}
		}

		/// <summary>
		/// Builds a machine placed by the user. Unless shouldBePlaced is set, it starts in the
		/// dragged state, where it follows the pointer as a sensor and only counts overlaps.
		/// </summary>
		public GraphicMachine(GraphicMachineType parent,IMachine logicPart,Game game,Point bodyPosition,bool isLocked, bool shouldBePlaced=false, int scaleX=1, int scaleY=1)
		{
			this.parent=parent;
			this.game=game;
			this.logicPart=logicPart;
			this.isLocked.Value=isLocked;
			this.scaleX=scaleX;
			this.scaleY=scaleY;

			GraficMachinePattern machinePattern=parent.GraphicMachinePattern;

			// Every picture of the pattern gets its own visual, all sized from the pattern shape's
			// original size; picture 0 is shown first.
			visual=new ThreeFrameworkElementsAsOne[machinePattern.GraficPart.Visual.Length];
			for (uint i=0;i<machinePattern.GraficPart.Visual.Length;++i)
			{
				visual[i]=machinePattern.createVisual(i,machinePattern.Shape.getOriginalSize());
			}
			selectedVisual=0;

			// Pixel position divided by ten gives physics units; a drop point of (120, 60) becomes
			// (12, 6).
			body=BodyFactory.CreateBody(game.ActWorld,new Vector2((float)bodyPosition.X/10,(float)bodyPosition.Y/10));
			body.LinearDamping=1f;

			if (machinePattern.GraficPart.IsStatic)
			{
				realType=FarseerPhysics.Dynamics.BodyType.Static;
			}
			else
			{
				realType=FarseerPhysics.Dynamics.BodyType.Dynamic;
			}
			machinePattern.Shape.attachFixtureToBody(body,scaleX,scaleY);
			// Read right after the fixtures are attached, before body.Mass is overridden with the
			// type's weight, so volume reflects the shape and not the chosen weight.
			volume=body.Mass/ShapePattern.startDensity;

			// join is called before registerMachine, so the logic part is bound to this machine
			// before the game knows about it.
			logicPart.join(this);

			game.registerMachine(this);
			// Sleeping is turned off so the body keeps receiving updates and contact callbacks
			// even when it is at rest.
			body.SleepingAllowed=false;

			if (shouldBePlaced)
			{
				placeMachine();
			}
			else
			{
				// Dragged state: the body is dynamic so it can be moved and can report contacts.
				// Gravity is zeroed so it does not fall, and as a sensor it passes through other
				// bodies while bodyOnCollisionGameStopped counts what it overlaps.
				body.BodyType=FarseerPhysics.Dynamics.BodyType.Dynamic;
				body.Mass=(float)Math.Abs(parent.getWeight());
				game.ActWorld.Gravity=Vector2.Zero;
				body.IsSensor=true;
				body.IgnoreCCD=true;

				body.OnCollision+=bodyOnCollisionGameStopped;
				body.OnSeparation+=bodyOnSeparationGameStopped;
			}
		}

		/// <summary>
		/// Builds a machine spawned during play by addMachine on another machine. It is placed at
		/// once, turned to the parent's rotation about its own shape centre, and given an initial
		/// impulse.
		/// </summary>
		public GraphicMachine(GraphicMachineType parent,IMachine logicPart,Game game,Point bodyPosition,int scaleX,int scaleY,double rotation,Vector2 forceToAply)
		{
			this.parent=parent;
			this.game=game;
			this.logicPart=logicPart;
			this.scaleX=scaleX;
			this.scaleY=scaleY;

			GraficMachinePattern machinePattern=parent.GraphicMachinePattern;

			visual=new ThreeFrameworkElementsAsOne[machinePattern.GraficPart.Visual.Length];
			for (uint i=0;i<machinePattern.GraficPart.Visual.Length;++i)
			{
				visual[i]=machinePattern.createVisual(i,machinePattern.Shape.getOriginalSize());
			}
			selectedVisual=0;

			body=BodyFactory.CreateBody(game.ActWorld,new Vector2((float)bodyPosition.X/10,(float)bodyPosition.Y/10));

			body.SleepingAllowed=false;
			body.LinearDamping=1f;
			body.IsSensor=false;
			body.IgnoreCCD=false;

			if (machinePattern.GraficPart.IsStatic)
			{
				realType=FarseerPhysics.Dynamics.BodyType.Static;
				body.BodyType=FarseerPhysics.Dynamics.BodyType.Static;
			}
			else
			{
				realType=FarseerPhysics.Dynamics.BodyType.Dynamic;
				body.BodyType=FarseerPhysics.Dynamics.BodyType.Dynamic;
			}
			machinePattern.Shape.attachFixtureToBody(body,scaleX,scaleY);
			volume=body.Mass/ShapePattern.startDensity;

			// Weight is only applied to dynamic bodies; a static body keeps the mass its fixtures
			// produced.
			if (body.BodyType.Equals(FarseerPhysics.Dynamics.BodyType.Dynamic))
			{
				body.Mass=(float)Math.Abs(parent.getWeight());
			}

			logicPart.join(this);
			logicPart.placeToGame();
			game.registerMachine(this);

			game.resetGravity();
			visual[selectedVisual].setParent(game);
			visual[selectedVisual].setSizeChangedEvent((Object sender, SizeChangedEventArgs e) => { update(); });
			if (errorImage!=null)
			{
				errorImage.Visibility=System.Windows.Visibility.Visible;
			}

			// Rotation is about the shape centre, not the body origin: rotating -centre and adding
			// +centre moves the origin so the centre stays put. With centre (10, 0) and a quarter
			// turn, -centre becomes (0, -10), so the origin shifts by (10, -10), and origin plus
			// the rotated centre (0, 10) is again X+10, Y.
			Point shapeCenter=parent.getShapeCenter();
			Point negativeCenterPos=new Point(-shapeCenter.X,-shapeCenter.Y);
			Point rotatedCenterpos=new Point(negativeCenterPos.X*Math.Cos(rotation)-negativeCenterPos.Y*Math.Sin(rotation),
				negativeCenterPos.X*Math.Sin(rotation)+negativeCenterPos.Y*Math.Cos(rotation));

			Point newBodyPosition=new Point(rotatedCenterpos.X+BodyPosition.X+shapeCenter.X,rotatedCenterpos.Y+BodyPosition.Y+shapeCenter.Y);
			body.Position=new Vector2((float)(newBodyPosition.X/10),(float)(newBodyPosition.Y/10));
			body.Rotation=(float)rotation;

			// Visuals are synced before the impulse is applied, so they start at the spawn pose.
			update();

			body.ApplyLinearImpulse(forceToAply);
		}

		/// <summary>
		/// True only when the dragged body overlaps nothing that was counted.
		/// </summary>
		internal bool canBePlaced()
		{
			return canBePlacedCounter==0;
		}

		/// <summary>
		/// Leaves the dragged state. The isParentSet guard makes a second call do nothing, so
		/// handlers and the logic part are only set up once per placement.
		/// </summary>
		public void placeMachine()
		{
			if (!visual[selectedVisual].isParentSet())
			{
				logicPart.placeToGame();
				// Restores the pattern's real body type, replacing the Dynamic type forced while
				// dragging.
				body.BodyType=realType;
				if (body.BodyType.Equals(FarseerPhysics.Dynamics.BodyType.Dynamic))
				{
					body.Mass=(float)Math.Abs(parent.getWeight());
				}
				// Gravity was zeroed for dragging; resetGravity is relied on to bring it back once
				// the machine is placed.
				game.resetGravity();
				body.IsSensor=false;
				body.IgnoreCCD=false;

				// The drag counters must stop here; otherwise contacts during play would keep
				// changing canBePlacedCounter.
				body.OnCollision-=bodyOnCollisionGameStopped;
				body.OnSeparation-=bodyOnSeparationGameStopped;

				visual[selectedVisual].setParent(game);
				visual[selectedVisual].setSizeChangedEvent((Object sender, SizeChangedEventArgs e) => { update(); });
				if (errorImage!=null)
				{
					errorImage.Visibility=System.Windows.Visibility.Visible;
				}
				update();
				// Same rule as the IsLocked setter: only unlocked machines, or any machine in the
				// editor, can be grabbed again.
				if (!isLocked.Value || game.IsEditable)
				{
					visual[selectedVisual].setMouseDownEvent(recatch);
				}

				visual[selectedVisual].setMouseEnterEvent(showOptions);
				visual[selectedVisual].setMouseLeaveEvent(hideOptions);
				// If the pointer is already over the machine when it is dropped, no MouseEnter
				// will fire, so the hover options are shown with a synthetic event.
				if (visual[selectedVisual].isMouseOver())
				{
					showOptions(null,new System.Windows.RoutedEventArgs(System.Windows.Input.Mouse.MouseEnterEvent));
				}
			}
		}

		/// <summary>
		/// Left-button handler on a placed machine. A double click in the editor toggles the lock;
		/// any other left click removes it from play and returns it to the dragged state through
		/// the parent type.
		/// </summary>
		void recatch(Object sender,MouseButtonEventArgs e)
		{
			// Marked handled so that the click does not also reach the canvas under the machine.
			e.Handled=true;
			if (e.ChangedButton==System.Windows.Input.MouseButton.Left)
			{
				if (game.IsEditable && e.ClickCount==2)
				{
					changeLock(sender,e);
				}
				else
				{
					// Mirrors the dragged-state setup of the first constructor, then detaches the
					// visual and every hover handler so that the machine can be moved freely.
					logicPart.removeFromGame();
					body.BodyType=FarseerPhysics.Dynamics.BodyType.Dynamic;
					game.ActWorld.Gravity=Vector2.Zero;
					body.IsSensor=true;
					body.IgnoreCCD=true;

					body.OnCollision+=bodyOnCollisionGameStopped;
					body.OnSeparation+=bodyOnSeparationGameStopped;

					visual[selectedVisual].unsetParent();
					visual[selectedVisual].unsetMouseDownEvent(recatch);
					visual[selectedVisual].unsetMouseEnterEvent(showOptions);
					visual[selectedVisual].unsetMouseLeaveEvent(hideOptions);
					visual[selectedVisual].unsetAround();
					if (errorImage!=null)
					{
						errorImage.Visibility=System.Windows.Visibility.Collapsed;
					}

					// The pointer's offset inside the visual is passed on so the machine keeps the
					// same grab point while it is dragged.
					Point mousePosition=e.GetPosition(game);
					Point visualPosition=visual[selectedVisual].getPosition();
					Point relativeOffsetOFVisual=new Point(mousePosition.X-visualPosition.X,mousePosition.Y-visualPosition.Y);

					parent.recatchMachineType(this,e,relativeOffsetOFVisual);
				}
			}
		}

		/// <summary>
		/// Tests the active condition against the current state. Centre and diameter come from the
		/// rotated shape centre and the diagonal of the final shape size, so a machine counts as
		/// escaped only once its whole extent is past the edge.
		/// </summary>
		public bool allConditionsFulfilled()
		{
			Point bodyPosition=BodyPosition;
			Point shapeCenter=parent.getShapeCenter();
			Point rotatedCenterpos=new Point(shapeCenter.X*Math.Cos(body.Rotation)-shapeCenter.Y*Math.Sin(body.Rotation),
				shapeCenter.X*Math.Sin(body.Rotation)+shapeCenter.Y*Math.Cos(body.Rotation));
			Point centerPosition=new Point(rotatedCenterpos.X+bodyPosition.X,rotatedCenterpos.Y+bodyPosition.Y);
			Point shapeSize=parent.getShapeFinalSize();
			double shapeDiameter=Math.Sqrt(shapeSize.X*shapeSize.X+shapeSize.Y*shapeSize.Y);

			// Margin in pixels beyond the screen edge. With a height of 600 and a diameter of 50,
			// EscapeDown becomes true once the centre's Y passes 670.
			int outsideDistance=20;

			switch (machineCondition.TypeOfCondition)
			{
				case ConditionsKind.None:
					return true;
				case ConditionsKind.Delete:
					// A Delete goal is met once the game no longer lists this machine, for example
					// after destroySelf or removal when far off screen.
					return !game.isRegistered(this);
				case ConditionsKind.Escape:
					return (centerPosition.Y+shapeDiameter<-outsideDistance) ||
							(centerPosition.Y-shapeDiameter>game.ActualHeight+outsideDistance) ||
							(centerPosition.X-shapeDiameter>game.ActualWidth+outsideDistance) ||
							(centerPosition.X+shapeDiameter<-outsideDistance);
				case ConditionsKind.EscapeUp:
					return (centerPosition.Y+shapeDiameter<-outsideDistance);
				case ConditionsKind.EscapeDown:
					return (centerPosition.Y-shapeDiameter>game.ActualHeight+outsideDistance);
				case ConditionsKind.EscapeRight:
					return (centerPosition.X-shapeDiameter>game.ActualWidth+outsideDistance);
				case ConditionsKind.EscapeLeft:
					return (centerPosition.X+shapeDiameter<-outsideDistance);
				case ConditionsKind.Machine:
					// Machine goals are judged entirely by the logic part, using the pair set in
					// setCondition.
					return logicPart.allConditionsFulfilled();
				case ConditionsKind.Position:
					return collidesWithSensor>0;
				default:
					return true;
			}
		}

		/// <summary>
		/// Registered on the sensor body. It counts only contacts between the sensor and this
		/// machine's body; the return value tells Farseer whether to keep the contact, so other
		/// bodies' contacts with the sensor are dropped.
		/// </summary>
		bool collisionWithSensor(Fixture fixtureA,Fixture fixtureB,FarseerPhysics.Dynamics.Contacts.Contact contact)
		{
			if ((fixtureA.Body.Equals(sensor) && fixtureB.Body.Equals(body)) ||
				(fixtureA.Body.Equals(body) && fixtureB.Body.Equals(sensor)))
			{
				++collidesWithSensor;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Decrements only for the same body pair that collisionWithSensor counted, which keeps
		/// collidesWithSensor equal to the number of live overlaps.
		/// </summary>
		void separationFromSensor(Fixture fixtureA,Fixture fixtureB)
		{
			if ((fixtureA.Body.Equals(sensor) && fixtureB.Body.Equals(body)) ||
				(fixtureA.Body.Equals(body) && fixtureB.Body.Equals(sensor)))
			{
				--collidesWithSensor;
			}
		}

		public Condition getCondition()
		{
			return machineCondition;
		}

		/// <summary>
		/// Applies a condition: it forwards Machine goals to the logic part, rebuilds the Position
		/// sensor, and resets the dialog copy. A static machine cannot move, so escape and position
		/// goals are replaced with a fresh Condition before they are stored.
		/// </summary>
		public void setCondition(Condition machineCondition)
		{
			if (realType.Equals(FarseerPhysics.Dynamics.BodyType.Static))
			{
				if (machineCondition.TypeOfCondition.Equals(ConditionsKind.Escape) ||
					machineCondition.TypeOfCondition.Equals(ConditionsKind.EscapeUp) ||
					machineCondition.TypeOfCondition.Equals(ConditionsKind.EscapeDown) ||
					machineCondition.TypeOfCondition.Equals(ConditionsKind.EscapeLeft) ||
					machineCondition.TypeOfCondition.Equals(ConditionsKind.EscapeRight) ||
					machineCondition.TypeOfCondition.Equals(ConditionsKind.Position))
				{
					machineCondition=new Condition();
				}
			}
			this.machineCondition=machineCondition;

			if (machineCondition.TypeOfCondition.Equals(ConditionsKind.Machine))
			{
				// Machine goals carry a (group, value) index pair matching
				// logicPart.getPossibleCondition; every other kind clears all logic-side
				// conditions.
				Pair<int,int> additionalCond=machineCondition.AdditionalInformations as Pair<int,int>;
				logicPart.setCondition(additionalCond.FirstValue,additionalCond.SecondValue);
			}
			else
			{
				logicPart.unsetAllConditions();
			}

			// Any old sensor is removed from the world here before a new one may be created below.
			if (sensor!=null)
			{
				game.ActWorld.RemoveBody(sensor);
				sensor=null;
			}
			if (machineCondition.TypeOfCondition.Equals(ConditionsKind.Position))
			{
				Pair<Point,Size> additionalCond=machineCondition.AdditionalInformations as Pair<Point,Size>;

				// The sensor's origin is the centre of the drawn rectangle. A goal at (100, 50)
				// with size 40 by 20 gives a centre of (120, 60) pixels, which is (12, 6) in
				// physics units, and the fixture is 4 by 2.
				sensor=BodyFactory.CreateBody(game.ActWorld,new Vector2((float)(additionalCond.FirstValue.X+additionalCond.SecondValue.Width/2)/10,(float)(additionalCond.FirstValue.Y+additionalCond.SecondValue.Height/2)/10));
				sensor.BodyType=FarseerPhysics.Dynamics.BodyType.Static;
				sensor.SleepingAllowed=false;
				sensor.IgnoreCCD=true;
				Fixture sensorFixture=FixtureFactory.AttachRectangle((float)additionalCond.SecondValue.Width/10,(float)additionalCond.SecondValue.Height/10,10,new Vector2(),sensor);
				// The sensor fixture only reports overlaps and never pushes the machine.
				sensorFixture.IsSensor=true;

				sensor.OnCollision+=collisionWithSensor;
				sensor.OnSeparation+=separationFromSensor;
			}
			// The dialog works on a copy, so choosing options without pressing ok leaves
			// machineCondition untouched.
			selectedCondition=machineCondition.copy();

			if (game.IsEditable && !IsLocked && !machineCondition.TypeOfCondition.Equals(ConditionsKind.None))
			{
				reportError("Please make sure that all unlocked machines has same condition. \nOtherwise you will not be able to distinguish what condition has which machine.",false);
			}
			else
			{
				closeError();
			}
		}

		/// <summary>
		/// Runs on mouse enter. It draws a lock-coloured border with a lock icon around the
		/// machine, and it builds the context menu whose items depend on editor mode and lock
		/// state.
		/// </summary>
		void showOptions(object sender,RoutedEventArgs e)
		{
			e.Handled=true;

			ContextMenu options=new ContextMenu();

			Grid around=new Grid();
			around.Width=visual[selectedVisual].Width;
			around.Height=visual[selectedVisual].Height;
			// Each binding reads isLocked.Value through a converter, so the overlay and menu
			// update by themselves when changeLock flips the value.
			Binding isLockedBindingColor=new Binding("Value");
			isLockedBindingColor.Source=isLocked;
			isLockedBindingColor.Converter=new BoolToBrushConverter();
			Border border=new Border();
			border.SetBinding(Border.BorderBrushProperty,isLockedBindingColor);
			border.BorderThickness=new Thickness(2);
			border.Margin=new Thickness(0);
			around.Children.Add(border);
			Binding isLockedBindingIcon=new Binding("Value");
			isLockedBindingIcon.Source=isLocked;
			isLockedBindingIcon.Converter=new BoolToIconConverter();
			Image icon=new Image();
			icon.Height=20;
			icon.VerticalAlignment=VerticalAlignment.Top;
			icon.HorizontalAlignment=HorizontalAlignment.Left;
			icon.Margin=new Thickness(-9);
			icon.SetBinding(Image.SourceProperty,isLockedBindingIcon);
			around.Children.Add(icon);

			Point visualLocation=Visual.getPosition();
			// A mirrored visual is reported at its unmirrored spot, so the overlay is reflected
			// across the body's X: 2*body - visual - width. With body X 100, visual X 80 and width
			// 30, the overlay goes to 90.
			if (scaleX==-1)
			{
				visualLocation.X=visualLocation.X+2*BodyPosition.X-2*visualLocation.X-Visual.Width;
			}
			if (scaleY==-1)
			{
				visualLocation.Y=visualLocation.Y+2*BodyPosition.Y-2*visualLocation.Y-Visual.Height;
			}

			visual[selectedVisual].setAround(around,visualLocation);

			// Lock, goal and description items exist only in the editor.
			if (game.IsEditable)
			{
				Binding menuItemLockHeader=new Binding("Value");
				menuItemLockHeader.Source=isLocked;
				menuItemLockHeader.Converter=new BoolToStringConverter();
				MenuItem menuItemLock=new MenuItem();
				Binding menuItemLockIcon=new Binding("Value");
				menuItemLockIcon.Source=isLocked;
				menuItemLockIcon.Converter=new NegatedBoolToIconConverter();
				menuItemLock.SetBinding(MenuItem.HeaderProperty,menuItemLockHeader);
				menuItemLock.Click+=changeLock;
				Image lockImage=new Image();
				lockImage.SetBinding(Image.SourceProperty,menuItemLockIcon);
				lockImage.Height=20;
				menuItemLock.Icon=lockImage;
				options.Items.Add(menuItemLock);

				MenuItem menuGoal=new MenuItem();
				menuGoal.Header="Set condition";
				menuGoal.Click+=showGoalsSetting;
				Image goalImage=new Image();
				goalImage.Source=new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/checkered-flag-icon.png"));
				goalImage.Height=20;
				menuGoal.Icon=goalImage;
				options.Items.Add(menuGoal);

				MenuItem menuDescription=new MenuItem();
				menuDescription.Header="Machine description";
				menuDescription.Click+=showDescription;
				Image descriptionImage=new Image();
				descriptionImage.Source=new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/Document-txt-icon.png"));
				descriptionImage.Height=20;
				menuDescription.Icon=descriptionImage;
				options.Items.Add(menuDescription);

			}
			// The menu is assigned only in this branch, so outside the editor a locked machine
			// gets no delete or flip menu.
			if (game.IsEditable || !IsLocked)
			{
				MenuItem menuDelete=new MenuItem();
				menuDelete.Header="Delete machine";
				menuDelete.Click+=moveToMenu;
				Image deleteImage=new Image();
				deleteImage.Source=new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/symbol-delete-icon.png"));
				deleteImage.Height=20;
				menuDelete.Icon=deleteImage;
				options.Items.Add(menuDelete);

				MenuItem menuFlipX=new MenuItem();
				menuFlipX.Header="Horizontal flip";
				menuFlipX.Click+=flipX;
				Image flipXImage=new Image();
				flipXImage.Source=new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/arrow-resize-icon.png"));
				flipXImage.Height=20;
				menuFlipX.Icon=flipXImage;
				options.Items.Add(menuFlipX);

				MenuItem menuFlipY=new MenuItem();
				menuFlipY.Header="Vertical flip";
				menuFlipY.Click+=flipY;
				Image flipYImage=new Image();
				flipYImage.Source=new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/arrow-resize-090-icon.png"));
				flipYImage.Height=20;
				menuFlipY.Icon=flipYImage;
				options.Items.Add(menuFlipY);

				// Closing the menu also runs hideOptions, so the overlay disappears unless the
				// pointer is still on the machine.
				options.Closed+=hideOptions;
				visual[selectedVisual].ContextMenu=options;
			}
		}

		/// <summary>
		/// Keeps the overlay while the pointer is over either the machine or its open context menu;
		/// it is removed only when the pointer is over neither.
		/// </summary>
		void hideOptions(object sender,RoutedEventArgs e)
		{
			e.Handled=true;
			if (!visual[selectedVisual].isMouseOver() && !visual[selectedVisual].isMouseOverContextMenu())
			{
				visual[selectedVisual].unsetAround();
			}
		}

		/// <summary>
		/// Builds and shows a modal dialog of radio buttons for choosing a goal. Rows are stacked
		/// top-down in one Grid by top margins, and height accumulates each row's offset and also
		/// sizes the window.
		/// </summary>
		void showGoalsSetting(object sender,RoutedEventArgs e)
		{
			goalSetting=new Window();

			int height=0;

			Grid content=new Grid();
			content.Background=Brushes.Cornsilk;

			RadioButton noneCondition=createRadioButton("Not in solution",new Thickness(5,height+=5,0,0),selectedCondition.TypeOfCondition==ConditionsKind.None,selectNoneCondition);
			content.Children.Add(noneCondition);

			// Escape and position goals are offered only for machines that can move, which matches
			// the filter in setCondition.
			if (!realType.Equals(FarseerPhysics.Dynamics.BodyType.Static))
			{
				Label escape=new Label();
				escape.Content="Escape from game:";
				escape.Margin=new Thickness(3,height+=25,0,0);
				escape.FontSize=15;
				content.Children.Add(escape);

				content.Children.Add(createRadioButton("Any side",new Thickness(25,height+=25,0,0),selectedCondition.TypeOfCondition==ConditionsKind.Escape,selectEscapeCondition));
				content.Children.Add(createRadioButton("Upper side",new Thickness(25,height+=20,0,0),selectedCondition.TypeOfCondition==ConditionsKind.EscapeUp,
					selectEscapeUpCondition));
				content.Children.Add(createRadioButton("Bottom side",new Thickness(25,height+=20,0,0),selectedCondition.TypeOfCondition==ConditionsKind.EscapeDown,
					selectEscapeDownCondition));
				content.Children.Add(createRadioButton("Right side",new Thickness(25,height+=20,0,0),selectedCondition.TypeOfCondition==ConditionsKind.EscapeRight,
					selectEscapeRightCondition));
				content.Children.Add(createRadioButton("Left side",new Thickness(25,height+=20,0,0),selectedCondition.TypeOfCondition==ConditionsKind.EscapeLeft,
					selectEscapeLeftCondition));

				content.Children.Add(createRadioButton("Get on place",new Thickness(5,height+=25,0,0),selectedCondition.TypeOfCondition==ConditionsKind.Position,selectPositionCondition));
			}
			content.Children.Add(createRadioButton("Destroy machine",new Thickness(5,height+=25,0,0),selectedCondition.TypeOfCondition==ConditionsKind.Delete,selectDeleteCondition));

			height+=25;
			// Adds one labelled group per condition set exposed by the logic part; each button's
			// Tag is its (group, value) pair, and a button is pre-checked when the current Machine
			// condition has the same pair.
			int possibleCondCount=logicPart.possibleConditionsCount();
			for (int i=0;i<possibleCondCount;i++)
			{
				HeadedValues value=logicPart.getPossibleCondition(i);
				Label headLabel=new Label();
				headLabel.Content=value.Head;
				headLabel.Margin=new Thickness(3,height,0,0);
				headLabel.FontSize=15;
				content.Children.Add(headLabel);
				height+=25;

				for (int j=0;j<value.Values.Length;j++)
				{
					Pair<int,int> tag=new Pair<int,int>(i,j);
					content.Children.Add(createRadioButton(value.Values[j],new Thickness(25,height,0,0),selectedCondition.TypeOfCondition==ConditionsKind.Machine && selectedCondition.AdditionalInformations is Pair<int,int> && (selectedCondition.AdditionalInformations as Pair<int,int>).FirstValue==i && (selectedCondition.AdditionalInformations as Pair<int,int>).SecondValue==j,tag,selectMachineCondition));
					height+=20;
				}
				height+=5;
			}
			height+=5;

			Button ok=new Button();
			ok.Content="ok";
			ok.VerticalAlignment=VerticalAlignment.Top;
			ok.HorizontalAlignment=HorizontalAlignment.Left;
			ok.Width=40;
			ok.Height=30;
			ok.Margin=new Thickness(5,height,0,0);
			ok.Click+=acceptNewCondition;
			content.Children.Add(ok);

			Button cancel=new Button();
			cancel.Content="cancel";
			cancel.VerticalAlignment=VerticalAlignment.Top;
			cancel.HorizontalAlignment=HorizontalAlignment.Left;
			cancel.Width=40;
			cancel.Height=30;
			cancel.Margin=new Thickness(50,height,0,0);
			cancel.Click+=keepOldCondition;
			content.Children.Add(cancel);

			height+=25;
			ScrollViewer viewer=new ScrollViewer();
			viewer.VerticalScrollBarVisibility=ScrollBarVisibility.Auto;
			viewer.HorizontalScrollBarVisibility=ScrollBarVisibility.Auto;
			viewer.Content=content;

			goalSetting.Content=viewer;
			goalSetting.Owner=Application.Current.MainWindow;//owning prevents allow availability of old window
			goalSetting.WindowStartupLocation=WindowStartupLocation.CenterOwner;

			//setting size
			goalSetting.Width=200;
			// The window grows with its content but is capped at 800 pixels; the ScrollViewer
			// handles anything taller.
			goalSetting.Height=Math.Min(800,height+50);

			// ShowDialog blocks until ok or cancel closes the window, and it also returns while
			// the window is hidden for position drawing.
			goalSetting.ShowDialog();
		}

		RadioButton createRadioButton(string content,Thickness margin,bool isChecked,RoutedEventHandler checkedEvent)
		{
			return createRadioButton(content,margin,isChecked,null,checkedEvent);
		}

		/// <summary>
		/// IsChecked is set before the Checked handler is attached, so pre-selecting the current
		/// option does not fire its select method.
		/// </summary>
		RadioButton createRadioButton(string content,Thickness margin,bool isChecked,object tag,RoutedEventHandler checkedEvent)
		{
			RadioButton toReturn=new RadioButton();
			toReturn.Content=content;
			toReturn.Margin=margin;
			toReturn.FontSize=15;
			toReturn.Tag=tag;
			toReturn.IsChecked=isChecked;
			if (checkedEvent!=null)
			{
				toReturn.Checked+=checkedEvent;
			}
			return toReturn;
		}

		/// <summary>
		/// Commits the edited copy; setCondition then replaces selectedCondition with a fresh copy
		/// of it.
		/// </summary>
		void acceptNewCondition(object sender,RoutedEventArgs e)
		{
			setCondition(selectedCondition);
			goalSetting.Close();
		}

		/// <summary>
		/// Discards the edits by copying the active condition back into selectedCondition.
		/// </summary>
		void keepOldCondition(object sender,RoutedEventArgs e)
		{
			selectedCondition=machineCondition.copy();
			goalSetting.Close();
		}

		void selectNoneCondition(object sender,RoutedEventArgs e)
		{
			selectedCondition.setConditionToNone();
		}

		void selectEscapeCondition(object sender,RoutedEventArgs e)
		{
			selectedCondition.setConditionToEscape();
		}
		void selectEscapeDownCondition(object sender,RoutedEventArgs e)
		{
			selectedCondition.setConditionToEscapeDown();
		}
		void selectEscapeLeftCondition(object sender,RoutedEventArgs e)
		{
			selectedCondition.setConditionToEscapeLeft();
		}
		void selectEscapeRightCondition(object sender,RoutedEventArgs e)
		{
			selectedCondition.setConditionToEscapeRight();
		}
		void selectEscapeUpCondition(object sender,RoutedEventArgs e)
		{
			selectedCondition.setConditionToEscapeUp();
		}

		void selectDeleteCondition(object sender,RoutedEventArgs e)
		{
			selectedCondition.setConditionToDelete();
		}

		void selectMachineCondition(object sender,RoutedEventArgs e)
		{
			// The sender's Tag is the (group, value) pair given to createRadioButton, so this
			// handler must only be attached to buttons built with a tag.
			Pair<int,int> conditionValue=(sender as RadioButton).Tag as Pair<int,int>;
			selectedCondition.setConditionToMachine(conditionValue.FirstValue,conditionValue.SecondValue);
		}

		/// <summary>
		/// Hides the goal dialog and covers the whole game area with a transparent rectangle that
		/// catches two clicks: the first starts the goal rectangle, and the second ends it.
		/// </summary>
		void selectPositionCondition(object sender,RoutedEventArgs e)
		{
			goalSetting.Hide();
			MessageBox.Show("Now you will draw rectangle to get in. First click on game screen will start drawing, second click will end it.");

			Rectangle drawingField=new Rectangle();
			drawingField.Width=game.ActualWidth;
			drawingField.Height=game.ActualHeight;
			// A transparent fill, unlike a null fill, makes the rectangle hit-testable, so it
			// receives the clicks.
			drawingField.Fill=Brushes.Transparent;
			game.Children.Add(drawingField);
			Canvas.SetLeft(drawingField,0);
			Canvas.SetTop(drawingField,0);
			drawingField.MouseDown+=startDrawingPosition;

			// Capturing the mouse sends all mouse events to the drawing field until
			// endDrawingPosition releases it.
			Mouse.Capture(drawingField);
		}

		/// <summary>
		/// The first click anchors the rectangle; the handlers are swapped so the next click
		/// finishes it, and mouse moves resize it in between.
		/// </summary>
		void startDrawingPosition(object sender,MouseButtonEventArgs e)
		{
			(sender as Rectangle).MouseDown-=startDrawingPosition;
			(sender as Rectangle).MouseDown+=endDrawingPosition;
			(sender as Rectangle).MouseMove+=drawingPosition;
			positionCondition=new Rectangle();
			positionCondition.Fill=Brushes.LightGray;
			positionCondition.Width=0;
			positionCondition.Height=0;
			game.Children.Add(positionCondition);
			startPosition=e.GetPosition(game);
			Canvas.SetLeft(positionCondition,startPosition.X);
			Canvas.SetTop(positionCondition,startPosition.Y);
		}

		/// <summary>
		/// Normalises the drag so that width and height are never negative. From a start of (100,
		/// 100) to a pointer at (60, 130), the rectangle sits at (60, 100) with size 40 by 30.
		/// </summary>
		void drawingPosition(object sender,MouseEventArgs e)
		{
			Point currPoint=e.GetPosition(game);
			Point newPosition=new Point(Math.Min(startPosition.X,currPoint.X),
				Math.Min(startPosition.Y,currPoint.Y));
			Size newSize=new Size(Math.Abs(currPoint.X-startPosition.X),Math.Abs(currPoint.Y-startPosition.Y));
			Canvas.SetLeft(positionCondition,newPosition.X);
			Canvas.SetTop(positionCondition,newPosition.Y);
			positionCondition.Width=newSize.Width;
			positionCondition.Height=newSize.Height;
		}

		/// <summary>
		/// The second click stores the normalised rectangle in selectedCondition, removes both
		/// helper rectangles, and reopens the goal dialog so the user can confirm.
		/// </summary>
		void endDrawingPosition(object sender,MouseButtonEventArgs e)
		{
			(sender as Rectangle).MouseDown-=endDrawingPosition;
			(sender as Rectangle).MouseMove-=drawingPosition;
			Mouse.Capture(null);

			//getting actual position and size
			Point currPoint=e.GetPosition(game);
			Point newPosition=new Point(Math.Min(startPosition.X,currPoint.X),
				Math.Min(startPosition.Y,currPoint.Y));
			Size newSize=new Size(Math.Abs(currPoint.X-startPosition.X),Math.Abs(currPoint.Y-startPosition.Y));

			selectedCondition.setConditionToPosition(newPosition,newSize);

			game.Children.Remove((Rectangle)sender);
			game.Children.Remove(positionCondition);
			positionCondition=null;

			goalSetting.ShowDialog();
		}

		void showDescription(object sender,RoutedEventArgs e)
		{
			string description=parent.Description;
			// A null or empty description falls back to a fixed apology message.
			if (description==null || description.Equals(""))
			{
				MessageBox.Show("We are sorry, no description is available for this machine.","Machine Description",MessageBoxButton.OK,MessageBoxImage.Asterisk);
			}
			else
			{
				MessageBox.Show(description,"Machine Description",MessageBoxButton.OK,MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Toggles the lock and re-evaluates the editor warning. Unlike the IsLocked setter, it
		/// does not touch the mouse-down handler.
		/// </summary>
		void changeLock(object sender,RoutedEventArgs e)
		{
			isLocked.Value=!isLocked.Value;
			if (game.IsEditable && !IsLocked && !machineCondition.TypeOfCondition.Equals(ConditionsKind.None))
			{
				reportError("Please make sure that all unlocked machines has same condition. \nOtherwise you will not be able to distinguish what condition has which machine.",false);
			}
			else
			{
				closeError();
			}
		}

		/// <summary>
		/// The origin is shifted before reload so that the mirrored shape covers the same place.
		/// With a centre X of 20, flipping to -1 moves the origin 40 pixels right, and flipping
		/// back moves it 40 pixels left.
		/// </summary>
		void flipX(object sender,RoutedEventArgs e)
		{
			scaleX*=-1;
			Point shapeCenter=parent.getShapeCenter();
			body.Position=new Vector2((float)(BodyPosition.X-2*scaleX*shapeCenter.X)/10,body.Position.Y);
			reloadMachine();
		}

		void flipY(object sender,RoutedEventArgs e)
		{
			scaleY*=-1;
			Point shapeCenter=parent.getShapeCenter();
			body.Position=new Vector2(body.Position.X,(float)(BodyPosition.Y-2*scaleY*shapeCenter.Y)/10);
			reloadMachine();
		}

		/// <summary>
		/// The public overload also adds a note to the game under the machine type's id; the
		/// private one can skip that for editor-only warnings.
		/// </summary>
		public void reportError(string error)
		{
			reportError(error,true);
		}

		/// <summary>
		/// Only one warning icon exists per machine. The first error creates it at the unrotated
		/// shape centre, and later errors are appended to its tooltip on new lines.
		/// </summary>
		void reportError(string error,bool reminder)
		{
			if (errorImage==null)
			{
				errorImage=new Image();
				errorImage.Source=new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/warning-icon.png"));
				errorImage.ToolTip=error;
				errorImage.Height=20;
				errorImage.VerticalAlignment=VerticalAlignment.Top;
				errorImage.HorizontalAlignment=HorizontalAlignment.Left;
				Point shapeCenter=parent.getShapeCenter();
				Canvas.SetLeft(errorImage,BodyPosition.X+shapeCenter.X);
				Canvas.SetTop(errorImage,BodyPosition.Y+shapeCenter.Y);
				Panel.SetZIndex(errorImage,10);
				game.Children.Add(errorImage);
			}
			else
			{
				errorImage.ToolTip=((string)errorImage.ToolTip)+'\n'+error;
			}
			if (reminder)
			{
				game.addNote(parent.getID(),error);
			}
		}

		/// <summary>
		/// Removes the icon and forgets it, so the next report starts a fresh tooltip.
		/// </summary>
		void closeError()
		{
			if (errorImage!=null)
			{
				game.Children.Remove(errorImage);
				errorImage=null;
			}
		}

		/// <summary>
		/// Moves the body to a pixel position and steps the world once, so contacts at the new spot
		/// are reported straight away. While dragging, these contacts feed canBePlacedCounter.
		/// </summary>
		public void bodyUpdate(Vector2 position)
		{
			body.Position=new Vector2(position.X/10,position.Y/10);
			if (errorImage!=null)
			{
				Canvas.SetLeft(errorImage,BodyPosition.X);
				Canvas.SetTop(errorImage,BodyPosition.Y);
			}
			game.ActWorld.Step(1);
		}

		/// <summary>
		/// Runs before the physics step: it clears isOnGround so that only this tick's contacts can
		/// set it, and it gives the logic part its pre-step hook.
		/// </summary>
		public void logicBeforeUpdate(TimeSpan span)
		{
			isOnGround=false;
			logicPart.logicBeforePhysicalUpdate();

			if (first)
			{
				first=false;
			}
			else
			{
				// The impulse points against gravity and grows with elapsed time and volume. For a
				// 35 ms span, volume 2 and downward gravity, it is (0, -1.4).
				int multiple=-1;
				if (game.ActWorld.Gravity.Y<0)
				{
					multiple=1;
				}
				body.ApplyLinearImpulse(new Vector2(0,(float)(span.TotalMilliseconds/35)*multiple*0.7f*volume));
			}
		}

		/// <summary>
		/// Syncs the shown visual and the warning icon to the body, advances a running push, drops
		/// the machine once it is far off screen, then gives the logic part its post-step hook.
		/// </summary>
		public void update()
		{
			// Each call takes one pushCountDown off the remaining push force, or removes the push
			// body once that force reaches zero.
			clearPushBody(false);
			visual[selectedVisual].setPosition(BodyPosition);
			visual[selectedVisual].setTranstormation(BodyPosition,body.Rotation,scaleX,scaleY);
			if (errorImage!=null)
			{
				Point shapeCenter=parent.getShapeCenter();
				Point rotatedCenterpos=new Point(shapeCenter.X*Math.Cos(body.Rotation)-shapeCenter.Y*Math.Sin(body.Rotation),
					shapeCenter.X*Math.Sin(body.Rotation)+shapeCenter.Y*Math.Cos(body.Rotation));
				Canvas.SetLeft(errorImage,BodyPosition.X+rotatedCenterpos.X);
				Canvas.SetTop(errorImage,BodyPosition.Y+rotatedCenterpos.Y);
			}

			// A machine leaving play whose goal is still unmet makes the level unwinnable; the
			// condition is checked before removal, so escape goals can still be judged.
			if (isOutOfGameScreen())
			{
				if (!allConditionsFulfilled())
				{
					game.notPossibleToWinAnymore();
				}
				removeFromGame();
			}

			logicPart.logicAfterPhysicalUpdate();
		}

		/// <summary>
		/// While a push is running, its body receives one countdown-sized impulse on every call.
		/// </summary>
		public void logicalUpdate()
		{
			logicPart.logicalUpdate();
			if (pushBody!=null)
			{
				pushBody.ApplyLinearImpulse(pushCountDown);
			}
		}

		/// <summary>
		/// Uses three shape diameters beyond the margin, against one in allConditionsFulfilled, so
		/// escape goals are met before the machine is removed. For a height of 600 and a diameter
		/// of 50, removal begins past a centre Y of 770.
		/// </summary>
		bool isOutOfGameScreen()
		{
			if (game.ActualWidth==0 && game.ActualHeight==0)
			{//used for places where object is not visualized
				return false;
			}

			Point bodyPosition=BodyPosition;
			Point shapeCenter=parent.getShapeCenter();
			Point rotatedCenterpos=new Point(shapeCenter.X*Math.Cos(body.Rotation)-shapeCenter.Y*Math.Sin(body.Rotation),
				shapeCenter.X*Math.Sin(body.Rotation)+shapeCenter.Y*Math.Cos(body.Rotation));
			Point centerPosition=new Point(rotatedCenterpos.X+bodyPosition.X,rotatedCenterpos.Y+bodyPosition.Y);
			Point shapeSize=parent.getShapeFinalSize();
			double shapeDiameter=Math.Sqrt(shapeSize.X*shapeSize.X+shapeSize.Y*shapeSize.Y);

			int outsideDistance=20;

			if ((centerPosition.Y+3*shapeDiameter<-outsideDistance) ||
				(centerPosition.Y-3*shapeDiameter>game.ActualHeight+outsideDistance) ||
				(centerPosition.X-3*shapeDiameter>game.ActualWidth+outsideDistance) ||
				(centerPosition.X+3*shapeDiameter<-outsideDistance))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Dragging counter: it counts a contact only when each fixture is either solid or belongs
		/// to this body, so the sensors of other machines are ignored. Returning true keeps the
		/// contact, which lets its separation fire later.
		/// </summary>
		bool bodyOnCollisionGameStopped(Fixture fixtureA,Fixture fixtureB,FarseerPhysics.Dynamics.Contacts.Contact contact)
		{
			if ((!fixtureA.IsSensor || fixtureA.Body.Equals(body)) &&
			(!fixtureB.IsSensor || fixtureB.Body.Equals(body)))
			{
				canBePlacedCounter++;
				countedContacts.Add(Tuple.Create(fixtureA,fixtureB));
				return true;
			}
			return false;
		}

		/// <summary>
		/// A pair is removed only if it matches a stored tuple; Tuple equality compares both
		/// fixtures in order, so only the exact pair that was counted is uncounted.
		/// </summary>
		void bodyOnSeparationGameStopped(Fixture fixtureA,Fixture fixtureB)
		{
			if ((!fixtureA.IsSensor || fixtureA.Body.Equals(body)) &&
			(!fixtureB.IsSensor || fixtureB.Body.Equals(body)) &&
			countedContacts.Remove(Tuple.Create(fixtureA,fixtureB)))
			{
				canBePlacedCounter--;
			}
			// A contact that already touched when the machine was picked up again was never
			// counted, so its separation is not counted either and the count stays at zero or more.
			if (canBePlacedCounter<0)
			{
				canBePlacedCounter=0;
			}
		}

		/// <summary>
		/// Hooks post-solve contact handling onto every fixture of the body, and makes the next
		/// logicBeforeUpdate skip its impulse.
		/// </summary>
		internal void secondPhaseStarted()
		{
			foreach (Fixture fix in body.FixtureList)
			{
				fix.AfterCollision+=bodyAfterCollision;
			}
			first=true;
		}

		/// <summary>
		/// The push body ignores the machine itself and anything static, so it only acts on other
		/// dynamic bodies.
		/// </summary>
		bool pushBodyOnCollision(Fixture fixtureA,Fixture fixtureB,FarseerPhysics.Dynamics.Contacts.Contact contact)
		{
			if (fixtureA.Body.Equals(body) || fixtureB.Body.Equals(body))
			{
				return false;
			}
			if (fixtureA.Body.IsStatic || fixtureB.Body.IsStatic)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Turns a resolved contact into a touch for the logic part. The normal is rotated into the
		/// body's own frame to find which side was hit, and the contact geometry is converted to
		/// pixels.
		/// </summary>
		void bodyAfterCollision(Fixture fixtureA,Fixture fixtureB,FarseerPhysics.Dynamics.Contacts.Contact contact)
		{
			// Contacts with the goal sensor or the push body are not touches.
			if (fixtureA.Body.Equals(sensor) || fixtureB.Body.Equals(sensor) || fixtureA.Body.Equals(pushBody) || fixtureB.Body.Equals(pushBody))
			{
				return;
			}

			Vector2 bodyNormal;
			FixedArray2<Vector2> points;
			contact.GetWorldManifold(out bodyNormal,out points);

			if (contact.FixtureB.Equals(fixtureA))
			{
				//we need normal from second's body side
				bodyNormal=bodyNormal*(-1);
			}

			Point relativeRotatedglobalNormal=new Point();
			// Rotating by minus the body rotation expresses the normal in the machine's unrotated
			// frame, so side codes stay the same however the machine is turned.
			relativeRotatedglobalNormal.X=bodyNormal.X*Math.Cos(-body.Rotation)-bodyNormal.Y*Math.Sin(-body.Rotation);
			relativeRotatedglobalNormal.Y=bodyNormal.X*Math.Sin(-body.Rotation)+bodyNormal.Y*Math.Cos(-body.Rotation);

			double angleOfNormal=Math.Atan2(relativeRotatedglobalNormal.Y,relativeRotatedglobalNormal.X);
			// A local normal of (0, 1) gives an angle of π/2; negated, that is -π/2, which is side
			// 0. That side counts as ground only while the body is turned by at most a quarter
			// turn either way.
			int contactSide=GetSideFromRadians(-angleOfNormal);
			if (contactSide==0 && body.Rotation>=(-Math.PI/2) && body.Rotation<=(Math.PI/2))
			{
				isOnGround=true;
			}

			// The other body's centre is passed along so the logic part knows where the touch came
			// from.
			Point toucherCenter;
			if (fixtureA.Body.Equals(body))
			{
				toucherCenter=getCenter(fixtureB.Body);
			}
			else
			{
				toucherCenter=getCenter(fixtureA.Body);
			}

			// Two manifold points describe a contact edge, which is sent as a Line shape in
			// pixels; otherwise the single first point is sent.
			if (contact.Manifold.PointCount==2)
			{
				Line line=new Line();
				line.X1=points[0].X*10;
				line.Y1=points[0].Y*10;
				line.X2=points[1].X*10;
				line.Y2=points[1].Y*10;
				Canvas.SetLeft(line,0);
				Canvas.SetTop(line,0);
				Point lineSize=new Point(Math.Abs(points[0].X*10-points[1].X*10),Math.Abs(points[0].Y*10-points[1].Y*10));
				// The line is never added to the canvas, so it is measured and laid out here by
				// hand before the logic part uses it.
				line.Measure(new Size(lineSize.X,lineSize.Y));
				line.Arrange(new Rect(0,0,lineSize.X,lineSize.Y));
				line.UpdateLayout();
				logicPart.physicalTouch(new object[] { line },toucherCenter);
			}
			else
			{
				logicPart.physicalTouch(new Point(points[0].X*10,points[0].Y*10),toucherCenter);
			}
		}

		/// <summary>
		/// Maps an angle in radians to a side code in π/4 bands: [0, π/4] is 1, [-π/4, 0] is 3,
		/// [-3π/4, -π/4] is 0, [-π, -3π/4] is -1, [3π/4, π] is -3 and [π/4, 3π/4] is 2. On a shared
		/// border, the earlier test wins, so 0 returns 1.
		/// </summary>
		int GetSideFromRadians(double radians)
		{
			if (radians>=0 && radians<=(float)Math.PI/4)
			{
				return 1;
			}
			if (radians>=-(float)Math.PI/4 && radians<=0)
			{
				return 3;
			}
			if (radians>=-3*(double)((float)Math.PI/4) && radians<=-(float)Math.PI/4)
			{
				return 0;
			}
			if (radians>=-(float)Math.PI && radians<=-3*(double)((float)Math.PI/4))
			{
				return -1;
			}
			if (radians>=3*(double)((float)Math.PI/4) && radians<=(float)Math.PI)
			{
				return -3;
			}
			if (radians>=(float)Math.PI/4 && radians<=3*(double)((float)Math.PI/4))
			{
				return 2;
			}
			//we should not be here
			return -2;
		}

		/// <summary>
		/// Bodies whose UserData is a Point store their shape-centre offset there; that offset is
		/// rotated with the body and added to its position. Any other body falls back to its
		/// origin.
		/// </summary>
		Point getCenter(FarseerPhysics.Dynamics.Body touchedBody)
		{
			if (touchedBody.UserData==null || !(touchedBody.UserData is Point))
			{
				return new Point(touchedBody.Position.X*10,touchedBody.Position.Y*10);
			}

			Point shapeCenter=(Point)touchedBody.UserData;

			Point rotatedCenterpos=new Point(shapeCenter.X*Math.Cos(touchedBody.Rotation)-shapeCenter.Y*Math.Sin(touchedBody.Rotation),
				shapeCenter.X*Math.Sin(touchedBody.Rotation)+shapeCenter.Y*Math.Cos(touchedBody.Rotation));
			Point centerPosition=new Point(
				touchedBody.Position.X*10+rotatedCenterpos.X,
				touchedBody.Position.Y*10+rotatedCenterpos.Y);

			return centerPosition;
		}

		/// <summary>
		/// True when any shape in the first group fills into, contains, or overlaps any shape in
		/// the second. If either group is empty or holds a non-Shape, the result is false.
		/// </summary>
		public bool intersects(Object[] firstVisible,Object[] secondVisible)
		{
			if (!areWPFShapes(firstVisible) || !areWPFShapes(secondVisible))
			{
				return false;
			}

			foreach (Object firstV in firstVisible)
			{
				Geometry geoA=getGeometry((Shape)firstV);
				foreach (Object secondV in secondVisible)
				{
					Geometry geoB=getGeometry((Shape)secondV);

					IntersectionDetail detail=geoA.FillContainsWithDetail(geoB);

					if (detail==IntersectionDetail.FullyContains ||
						detail==IntersectionDetail.FullyInside ||
						detail==IntersectionDetail.Intersects)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when the point lies inside the fill of any shape in the group, in canvas
		/// coordinates after getGeometry's shift.
		/// </summary>
		public bool intersects(Object[] firstVisible,Point point)
		{
			if (!areWPFShapes(firstVisible))
			{
				return false;
			}

			foreach (Object firstV in firstVisible)
			{
				Geometry geoA=getGeometry((Shape)firstV);
				bool contains=geoA.FillContains(point);

				if (contains)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// addVisible and removeVisible ignore a group as a whole when any member is not a WPF
		/// Shape.
		/// </summary>
		public void addVisible(Object[] visibleGroup)
		{
			if (!areWPFShapes(visibleGroup))
			{
				return;
			}

			foreach (Shape visible in visibleGroup)
			{
				game.Children.Add(visible);
			}
		}

		public void removeVisible(Object[] visibleGroup)
		{
			if (!areWPFShapes(visibleGroup))
			{
				return;
			}

			foreach (Shape visible in visibleGroup)
			{
				game.Children.Remove(visible);
			}
		}

		/// <summary>
		/// Moves each shape and replaces its group rotation. Index 2 is the zero-angle placeholder
		/// that convertToVisible puts third, so that layout must not change.
		/// </summary>
		public void updateVisible(VisibleGroupInWorldInfo visibleGroupInfo)
		{
			if (!areWPFShapes(visibleGroupInfo.visibles))
			{
				return;
			}

			foreach (VisibleInWorldInfo visible in visibleGroupInfo.visibles)
			{
				Canvas.SetLeft(visible.visible as Shape,visible.position.X);
				Canvas.SetTop(visible.visible as Shape,visible.position.Y);

				RotateTransform rotation=new RotateTransform(visibleGroupInfo.angle,visible.rotationCenter.X,visible.rotationCenter.Y);
				if ((visible.visible as Shape).RenderTransform is TransformGroup)
				{
					TransformGroup trans=(visible.visible as Shape).RenderTransform as TransformGroup;
					trans.Children[2]=rotation;
				}
				else
				{
					(visible.visible as Shape).RenderTransform=rotation;
				}
			}
		}

		/// <summary>
		/// Converts the logic part's shapes into WPF shapes with a three-step transform: the
		/// shape's own rotation, then the flip scale about the machine origin, then a rotation
		/// placeholder. Shapes that cannot be converted are skipped, so the output arrays match
		/// each other but not the input.
		/// </summary>
		public Object[] convertToVisible(VisibleObject[] oneVisibleGroup,out Point[] relativePositionOfSignalParts)
		{
			List<Object> toreturn=new List<Object>();
			List<Point> relativePositions=new List<Point>();
			for (int i=0;i<oneVisibleGroup.Length;++i)
			{
				Point relativePosition;
				Shape shape=toWPFShapeTransformation(oneVisibleGroup[i].Visible,oneVisibleGroup[i].VisibleColor,out relativePosition);
				if (shape!=null)
				{
					relativePositions.Add(relativePosition);
					TransformGroup trans=new TransformGroup();
					trans.Children.Add(new RotateTransform(oneVisibleGroup[i].Angle,oneVisibleGroup[i].RotationCenter.X,oneVisibleGroup[i].RotationCenter.Y));
					trans.Children.Add(new ScaleTransform(scaleX,scaleY,0-relativePosition.X,0-relativePosition.Y));
					trans.Children.Add(new RotateTransform(0,-relativePosition.X,-relativePosition.Y));
					shape.RenderTransform=trans;
					toreturn.Add(shape);
				}
			}
			relativePositionOfSignalParts=relativePositions.ToArray();
			return toreturn.ToArray();
		}

		public Point getPosition()
		{
			return BodyPosition;
		}

		public Point getCenterShapePosition()
		{
			Point shapeCenter=parent.getShapeCenter();
			Point rotatedShapeCenter=new Point(shapeCenter.X*Math.Cos(body.Rotation)-shapeCenter.Y*Math.Sin(body.Rotation),
				shapeCenter.X*Math.Sin(body.Rotation)+shapeCenter.Y*Math.Cos(body.Rotation));
			Point bodyPosition=BodyPosition;
			return new Point(bodyPosition.X+rotatedShapeCenter.X,BodyPosition.Y+rotatedShapeCenter.Y);
		}

		/// <summary>
		/// Radians to degrees, so π gives 180.
		/// </summary>
		public double getRotation()
		{
			return (body.Rotation*360)/(2*Math.PI);
		}

		public bool standsOnGround()
		{
			return isOnGround;
		}

		public bool verticallyFlipped()
		{
			return scaleY==-1;
		}

		public bool horizontallyFlipped()
		{
			return scaleX==-1;
		}

		/// <summary>
		/// Switches the shown picture only when the index is in range and that visual is defined;
		/// the old visual is detached first. Any other index is reported as an error and leaves the
		/// picture unchanged.
		/// </summary>
		public void setPicture(int setTo)
		{
			if (setTo>=0 && setTo<visual.Length && visual[setTo].isDefined())
			{
				visual[selectedVisual].unsetParent();
				selectedVisual=(uint)setTo;
				visual[selectedVisual].setParent(game);
				update();
			}
			else
			{
				reportError("Program of this machine tried to set nonexisted picture - picture number "+setTo);
			}
		}

		/// <summary>
		/// The isRegistered guard makes repeated calls do nothing. Removal happens before the goal
		/// check, so a Delete goal sees the machine as gone and counts as met.
		/// </summary>
		public void destroySelf()
		{
			if (!game.isRegistered(this))
			{
				return;
			}

			removeFromGame();

			if (!allConditionsFulfilled())
			{
				game.notPossibleToWinAnymore();
			}
		}

		/// <summary>
		/// Spawns another machine type. The requested point minus the shape centre gives the new
		/// body origin, adjusted by twice the centre on mirrored axes. A point (50, 40) with centre
		/// (10, 5) gives (40, 35), or X 60 when mirrored horizontally.
		/// </summary>
		public void addMachine(Guid id,int positionX,int positionY,int direction,int force)
		{
			if (force<0)
			{
				reportError("This machine tried to add new machine with negative force to aply.");
				return;
			}
			if (!MachineBuilder.MainWindow.machineTypes.ContainsKey(id))
			{
				reportError("This machine tried to add non-existing machine.");
				return;
			}
			Vector2 forceToAply=translateForce(direction,force);

			Point bodyCenter=parent.getShapeCenter();
			bodyCenter.X=positionX-bodyCenter.X;
			bodyCenter.Y=positionY-bodyCenter.Y;

			Point shapeCenter=parent.getShapeCenter();
			if (scaleX==-1)
			{
				bodyCenter.X=bodyCenter.X+2*shapeCenter.X;
			}
			if (scaleY==-1)
			{
				bodyCenter.Y=bodyCenter.Y+2*shapeCenter.Y;
			}

			// Unknown ids were rejected above, so this lookup only runs for registered types;
			// unfinished types are reported instead of spawned.
			IGraphicMachineType machineType=MachineBuilder.MainWindow.machineTypes[id];
			if (((GraphicMachineType)machineType).isReadyToUse())
			{
				((GraphicMachineType)machineType).addMachineToGame(game,bodyCenter,scaleX,scaleY,body.Rotation,new Point(forceToAply.X,forceToAply.Y));
			}
			else
			{
				reportError("This machine tried to create unfinished machine.");
			}
		}

		/// <summary>
		/// Applies the impulse to this body directly; a negative force is reported and ignored.
		/// </summary>
		public void move(int direction,int force)
		{
			if (force<0)
			{
				reportError("This machine tried to move with negative force.");
				return;
			}
			body.ApplyLinearImpulse(translateForce(direction,force));
		}

		/// <summary>
		/// Starts a push using a clone of the body, weighted like the machine. Only one push runs
		/// at a time, and while one is active, further calls change nothing.
		/// </summary>
		public void push(int direction,int force)
		{
			if (!game.isRegistered(this))
			{
				return;
			}

			if (force<0)
			{
				reportError("This machine tried to push with negative force.");
				return;
			}
			Vector2 forceToAply=translateForce(direction,force);

			if (pushBody==null)
			{
				pushBody=body.DeepClone();
				pushBody.BodyType=FarseerPhysics.Dynamics.BodyType.Dynamic;
				pushBody.Mass=(float)Math.Abs(parent.getWeight());
				pushBody.OnCollision+=pushBodyOnCollision;
				pushForce=forceToAply;
				// The countdown is a quarter of the force. A force of (8, 0) drops to 6, 4, 2 and
				// 0 over four updates, and the fifth update removes the push body.
				pushCountDown=new Vector2(forceToAply.X/4,forceToAply.Y/4);
			}
		}

		void reloadMachine()
		{
			game.reload(this);
		}

		void moveToMenu(object sender,RoutedEventArgs e)
		{
			moveToMenu();
		}

		/// <summary>
		/// Takes the machine out of play and then tells the parent type, so the machine goes back
		/// to the menu.
		/// </summary>
		internal void moveToMenu()
		{
			removeFromGame();
			parent.machineWasRemoved(this);
		}

		/// <summary>
		/// Full teardown: the logic part, gravity, the sensor, the visual, the body, the game
		/// registration, any push body, and the warning icon.
		/// </summary>
		internal void removeFromGame()
		{
			logicPart.removeFromGame();
			game.resetGravity();
			if (sensor!=null)
			{
				game.ActWorld.RemoveBody(sensor);
				sensor=null;
			}
			visual[selectedVisual].unsetParent();
			game.ActWorld.RemoveBody(body);
			game.unregisterMachine(this);
			clearPushBody(true);
			closeError();
		}

		/// <summary>
		/// Builds a coloured WPF shape from a logic shape and shifts its position by the offset
		/// between visual 0's centre and its element centre, so the shape sits relative to the
		/// machine picture.
		/// </summary>
		System.Windows.Shapes.Shape toWPFShapeTransformation(GraphicIO.Shape pattern,Paint color,out Point relativePosition)
		{
			//first is shape transformation
			System.Windows.Shapes.Shape visibleShape=transformShape(pattern,out relativePosition);
			if (visibleShape==null)
			{
				return null;
			}

			//second is color transformation
			if (visibleShape is System.Windows.Shapes.Line)
			{
				visibleShape.Stroke=transformColor(color);
			}
			else
			{
				visibleShape.Fill=transformColor(color);
			}

			//position correction
			Point parentCenter=visual[0].getCenterPosition();
			Point shapeCenter=visual[0].getElementCenterPosition(visual[0].getPosition());
			relativePosition.X=relativePosition.X-shapeCenter.X+parentCenter.X;
			relativePosition.Y=relativePosition.Y-shapeCenter.Y+parentCenter.Y;

			// A negative z-index draws these shapes under items with a higher z-index, such as the
			// warning icon at 10.
			Panel.SetZIndex(visibleShape,-5);

			return visibleShape;
		}

		/// <summary>
		/// Turns a logic shape into a WPF shape drawn from (0, 0), and returns its top-left offset
		/// in relativePosition. Unknown kinds give null and a zero offset.
		/// </summary>
		System.Windows.Shapes.Shape transformShape(GraphicIO.Shape pattern,out Point relativePosition)
		{
			if (pattern is RectShape)
			{
				// Width comes from vertices 0 and 1, and height from vertices 1 and 2. For (10,
				// 20), (50, 20), (50, 60), that is a 40 by 40 rectangle centred at (30, 40),
				// placed at (10, 20).
				Point pos=((RectShape)pattern).Vertices[0];
				Point centerPosition=new Point((pos.X+((RectShape)pattern).Vertices[1].X)/2,
					(((RectShape)pattern).Vertices[1].Y+((RectShape)pattern).Vertices[2].Y)/2);
				System.Windows.Shapes.Rectangle rectangle=new System.Windows.Shapes.Rectangle();
				rectangle.Width=Math.Abs(((RectShape)pattern).Vertices[0].X-((RectShape)pattern).Vertices[1].X);
				rectangle.Height=Math.Abs(((RectShape)pattern).Vertices[1].Y-((RectShape)pattern).Vertices[2].Y);

				relativePosition=new Point(centerPosition.X-rectangle.Width/2,centerPosition.Y-rectangle.Height/2);
				return rectangle;
			}
			else if (pattern is PolygonShape)
			{
				System.Windows.Shapes.Polygon pol=new System.Windows.Shapes.Polygon();
				// Vertices are shifted by the minimum corner so the polygon starts at (0, 0), and
				// that corner becomes the offset.
				Point min=MinMax.min(((PolygonShape)pattern).Vertices);
				Point max=MinMax.max(((PolygonShape)pattern).Vertices);

				foreach (Point point in ((PolygonShape)pattern).Vertices)
				{
					pol.Points.Add(new Point(point.X-min.X,point.Y-min.Y));
				}
				pol.Width=max.X-min.X;
				pol.Height=max.Y-min.Y;

				relativePosition=new Point(min.X,min.Y);
				return pol;
			}
			else if (pattern is EllipseShape)
			{
				Point center=((EllipseShape)pattern).Center;
				System.Windows.Shapes.Ellipse ellipse=new System.Windows.Shapes.Ellipse();
				ellipse.Width=((EllipseShape)pattern).Width;
				ellipse.Height=((EllipseShape)pattern).Height;

				relativePosition=new Point(center.X-ellipse.Width/2,center.Y-ellipse.Height/2);
				return ellipse;
			}
			else if (pattern is SemiCircleShape)
			{
				Point center=((SemiCircleShape)pattern).Center;
				Path path=new Path();
				path.Width=((SemiCircleShape)pattern).Width;
				path.Height=((SemiCircleShape)pattern).Height;

				// The upper half of an ellipse, drawn as an arc from the bottom-left to the
				// bottom-right corner and closed along the bottom. The offset puts the centre at
				// the middle of the flat side.
				PathFigure oneLine=new PathFigure();
				oneLine.StartPoint=new Point(0,path.Height);
				oneLine.Segments.Add(new ArcSegment(new Point(path.Width,path.Height),new Size(path.Width/2,path.Height),0,false,SweepDirection.Clockwise,false));
				oneLine.Segments.Add(new LineSegment(new Point(0,path.Height),false));
				PathGeometry geometry=new PathGeometry();
				geometry.Figures.Add(oneLine);
				path.Data=geometry;

				relativePosition=new Point(center.X-path.Width/2,center.Y-path.Height);
				return path;
			}
			else if (pattern is LineShape2)
			{
				Line line=new Line();
				line.StrokeThickness=((LineShape2)pattern).Width;

				// The stroke thickness widens the bounds, so the top-left corner is pulled back by
				// the thickness translation scaled by the line width.
				Point traslate=LineMath.getStrokeThicknessTranslation(Math.Abs(((LineShape2)pattern).First.X-((LineShape2)pattern).Second.X),Math.Abs(((LineShape2)pattern).First.Y-((LineShape2)pattern).Second.Y));
				traslate.X*=((LineShape2)pattern).Width;
				traslate.Y*=((LineShape2)pattern).Width;
				Point leftTop=new Point(Math.Min(((LineShape2)pattern).First.X,((LineShape2)pattern).Second.X)-traslate.X,Math.Min(((LineShape2)pattern).First.Y,((LineShape2)pattern).Second.Y)-traslate.Y);
				line.X1=((LineShape2)pattern).First.X-leftTop.X;
				line.Y1=((LineShape2)pattern).First.Y-leftTop.Y;
				line.X2=((LineShape2)pattern).Second.X-leftTop.X;
				line.Y2=((LineShape2)pattern).Second.Y-leftTop.Y;

				// The screen diagonal is the length for the far points, so an endless end reaches
				// past any edge of the screen.
				double screenSize=Math.Sqrt(game.ActualHeight*game.ActualHeight+game.ActualWidth*game.ActualWidth);
				Point start=new Point(line.X1,line.Y1);
				Point end=new Point(line.X2,line.Y2);
				int pointsInInfinity=((LineShape2)pattern).PointsInInfinity;
				// One endless end extends the line past its second point; when the first point
				// lies beyond it on an axis, the top-left corner moves instead, so coordinates
				// stay measured from it.
				if (pointsInInfinity==1)
				{
					Ray ray=new Ray(start,end);
					Point nowhere=ray.getInfinitePoint(screenSize,screenSize);
					if (line.X1>line.X2)
					{
						leftTop.X+=nowhere.X-line.X2;
						line.X1+=Math.Abs(line.X2-nowhere.X);
					}
					else
					{
						line.X2=nowhere.X;
					}
					if (line.Y1>line.Y2)
					{
						leftTop.Y+=nowhere.Y-line.Y2;
						line.Y1+=Math.Abs(line.Y2-nowhere.Y);
					}
					else
					{
						line.Y2=nowhere.Y;
					}
				}
				else if (pointsInInfinity>1)
				{
					Ray ray=new Ray(start,end);
					Point infinityEnd1=ray.getInfinitePoint(screenSize,screenSize);
					Point infinityEnd2=ray.getInfinitePointReverse(screenSize,screenSize);

					if (line.X1>line.X2)
					{
						leftTop.X+=infinityEnd2.X-line.X2;
						line.X1+=Math.Abs(infinityEnd2.X-infinityEnd1.X);
					}
					else
					{
						leftTop.X+=infinityEnd1.X-line.X1;
						line.X2+=Math.Abs(infinityEnd2.X-infinityEnd1.X);
					}
					if (line.Y1>line.Y2)
					{
						leftTop.Y+=infinityEnd2.Y-line.Y2;
						line.Y1+=Math.Abs(infinityEnd2.Y-infinityEnd1.Y);
					}
					else
					{
						leftTop.Y+=infinityEnd1.Y-line.Y1;
						line.Y2+=Math.Abs(infinityEnd2.Y-infinityEnd1.Y);
					}
				}
				// The size includes the thickness on both sides, so the element's bounds cover the
				// whole stroke.
				line.Width=Math.Abs(line.X1-line.X2)+traslate.X*2;
				line.Height=Math.Abs(line.Y1-line.Y2)+traslate.Y*2;//it is there for right size counting

				relativePosition=new Point(leftTop.X,leftTop.Y);
				return line;
			}
			relativePosition=new Point();
			return null;
		}

		/// <summary>
		/// A solid paint becomes a SolidColorBrush. Gradient paints turn each part into a stop by
		/// recursion, then rotate the brush about its origin; any other paint kind throws.
		/// </summary>
		Brush transformColor(Paint color)
		{
			if (color is SolidColorPaint)
			{
				return new SolidColorBrush(System.Windows.Media.Color.FromArgb((color as SolidColorPaint).A,(color as SolidColorPaint).R,(color as SolidColorPaint).G,(color as SolidColorPaint).B));
			}

			GradientStopCollection gradientColors=new GradientStopCollection();
			foreach (PartialBrush fill in (color as NoSolidColorPaint).fill)
			{
				gradientColors.Add(new GradientStop((transformColor(fill.color) as SolidColorBrush).Color,fill.Value));
			}
			double orientation=(color as NoSolidColorPaint).angle;
			Point rotationCenter=(color as NoSolidColorPaint).rotationOrigin;

			if (color is LinearColorPaint)
			{
				LinearGradientBrush toReturn=new LinearGradientBrush(gradientColors);
				toReturn.RelativeTransform=new RotateTransform(orientation,rotationCenter.X,rotationCenter.Y);
				return toReturn;
			}
			else if (color is RadialColorPaint)
			{
				RadialGradientBrush toReturn=new RadialGradientBrush(gradientColors);
				toReturn.RelativeTransform=new RotateTransform(orientation,rotationCenter.X,rotationCenter.Y);
				toReturn.GradientOrigin=(color as RadialColorPaint).gradientOrigin;
				return toReturn;
			}

			throw new NotSupportedException("Just SolidColorPaint, LinearColorPaint and RadialColorPaint are supported.");
		}

		/// <summary>
		/// Both overloads return true for an empty group, so empty input passes the check.
		/// </summary>
		bool areWPFShapes(Object[] visibleGroup)
		{
			foreach (Object visible in visibleGroup)
			{
				if (!(visible is Shape))
				{
					return false;
				}
			}
			return true;
		}

		bool areWPFShapes(VisibleInWorldInfo[] visibleInfo)
		{
			foreach (VisibleInWorldInfo visible in visibleInfo)
			{
				if (!(visible.visible is Shape))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the shape's rendered geometry in canvas coordinates by shifting it by the Canvas
		/// left and top. Polygons, paths and lines are rebuilt as path geometry, and any other
		/// shape throws.
		/// </summary>
		System.Windows.Media.Geometry getGeometry(System.Windows.Shapes.Shape pattern)
		{
			Geometry geometry=pattern.RenderedGeometry;
			Point traslate=new Point(Canvas.GetLeft(pattern),Canvas.GetTop(pattern));
			if (geometry is StreamGeometry && geometry.IsEmpty())
			{
				return geometry;
			}
			//translatin position
			//first simple geometry
			if (pattern is Rectangle)
			{
				Rect newPosition=((RectangleGeometry)geometry).Rect;
				newPosition.X+=traslate.X;
				newPosition.Y+=traslate.Y;
				((RectangleGeometry)geometry).Rect=newPosition;
			}
			else if (pattern is System.Windows.Shapes.Ellipse)
			{
				Point newCenter=((EllipseGeometry)geometry).Center;
				newCenter.X+=traslate.X;
				newCenter.Y+=traslate.Y;
				((EllipseGeometry)geometry).Center=newCenter;
			}
			else//complicated geometry
			  if (pattern is Polygon)
			{
				// Polygon geometry may come as a StreamGeometry, whose points cannot be edited, so
				// it is flattened and cloned into an editable PathGeometry first.
				if (geometry is StreamGeometry)//needs to be converted to path
				{
					geometry=((StreamGeometry)geometry).GetFlattenedPathGeometry();
					geometry=geometry.Clone();
				}
				foreach (PathFigure oneFigure in ((PathGeometry)geometry).Figures)
				{
					oneFigure.StartPoint=new Point(traslate.X+oneFigure.StartPoint.X,traslate.Y+oneFigure.StartPoint.Y);
					foreach (PathSegment seg in oneFigure.Segments)
					{
						if (seg is LineSegment)
						{
							((LineSegment)seg).Point=new Point(traslate.X+((LineSegment)seg).Point.X,traslate.Y+((LineSegment)seg).Point.Y);
						}
						else
						  if (seg is PolyLineSegment)
						{
							for (int i=0;i<((PolyLineSegment)seg).Points.Count;i++)
							{
								Point old=((PolyLineSegment)seg).Points[i];
								((PolyLineSegment)seg).Points[i]=new Point(traslate.X+old.X,traslate.Y+old.Y);
							}
						}
					}
				}
			}
			else if (pattern is Path)
			{
				foreach (PathFigure oneFigure in ((PathGeometry)geometry).Figures)
				{
					oneFigure.StartPoint=new Point(traslate.X+oneFigure.StartPoint.X,traslate.Y+oneFigure.StartPoint.Y);
					foreach (PathSegment seg in oneFigure.Segments)
					{
						if (seg is ArcSegment)
						{
							((ArcSegment)seg).Point=new Point(traslate.X+((ArcSegment)seg).Point.X,traslate.Y+((ArcSegment)seg).Point.Y);
						}
						else
						  if (seg is LineSegment)
						{
							((LineSegment)seg).Point=new Point(traslate.X+((LineSegment)seg).Point.X,traslate.Y+((LineSegment)seg).Point.Y);
						}
						else
						  if (seg is PolyLineSegment)
						{
							for (int i=0;i<((PolyLineSegment)seg).Points.Count;i++)
							{
								Point old=((PolyLineSegment)seg).Points[i];
								((PolyLineSegment)seg).Points[i]=new Point(traslate.X+old.X,traslate.Y+old.Y);
							}
						}
					}
				}
			}
			else if (pattern is Line)//special type
			{
				Point point1;
				Point point2;
				if (((LineGeometry)geometry).StartPoint.X<((LineGeometry)geometry).EndPoint.X)
				{
					point1=new Point(((LineGeometry)geometry).StartPoint.X+traslate.X,((LineGeometry)geometry).StartPoint.Y+traslate.Y);
					point2=new Point(((LineGeometry)geometry).EndPoint.X+traslate.X,((LineGeometry)geometry).EndPoint.Y+traslate.Y);
				}
				else
				{
					point1=new Point(((LineGeometry)geometry).EndPoint.X+traslate.X,((LineGeometry)geometry).EndPoint.Y+traslate.Y);
					point2=new Point(((LineGeometry)geometry).StartPoint.X+traslate.X,((LineGeometry)geometry).StartPoint.Y+traslate.Y);
				}
				//how much change point in Y and X
				Point thicknessEffect=LineMath.getStrokeThicknessTranslation(Math.Abs(point1.X-point2.X),Math.Abs(point1.Y-point2.Y));
				thicknessEffect.X*=pattern.StrokeThickness;
				thicknessEffect.Y*=pattern.StrokeThickness;

				//convert line to path
				Point strokeThicknessTranslation=new Point(Math.Sqrt(pattern.StrokeThickness*pattern.StrokeThickness/4-thicknessEffect.Y*thicknessEffect.Y),Math.Sqrt(pattern.StrokeThickness*pattern.StrokeThickness/4-thicknessEffect.X*thicknessEffect.X));
				PathGeometry newGeo=new PathGeometry();
				PathFigure newFig=new PathFigure();

				// Corners are taken in order around the stroke, depending on whether the line
				// falls or rises, to give a closed quadrilateral that overlap tests can fill.
				if (point1.Y<point2.Y)
				{
					Point startOfDrawing=new Point(point1.X+strokeThicknessTranslation.X,point1.Y-thicknessEffect.Y);
					newFig.StartPoint=startOfDrawing;
					newFig.Segments.Add(new LineSegment(new Point(point2.X+thicknessEffect.X,point2.Y-strokeThicknessTranslation.Y),false));
					newFig.Segments.Add(new LineSegment(new Point(point2.X-strokeThicknessTranslation.X,point2.Y+thicknessEffect.Y),false));
					newFig.Segments.Add(new LineSegment(new Point(point1.X-thicknessEffect.X,point1.Y+strokeThicknessTranslation.Y),false));
					newFig.Segments.Add(new LineSegment(startOfDrawing,false));
				}
				else
				{
					Point startOfDrawing=new Point(point1.X-thicknessEffect.X,point1.Y-strokeThicknessTranslation.Y);
					newFig.StartPoint=startOfDrawing;
					newFig.Segments.Add(new LineSegment(new Point(point2.X-strokeThicknessTranslation.X,point2.Y-thicknessEffect.Y),false));
					newFig.Segments.Add(new LineSegment(new Point(point2.X+thicknessEffect.X,point2.Y+strokeThicknessTranslation.Y),false));
					newFig.Segments.Add(new LineSegment(new Point(point1.X+strokeThicknessTranslation.X,point1.Y+thicknessEffect.Y),false));
					newFig.Segments.Add(new LineSegment(startOfDrawing,false));
				}
				newGeo.Figures.Add(newFig);
				geometry=newGeo;
			}
			else
			{
				throw new Exception("Shape not supported.");
			}

			//rotating
			TransformGroup transGroup=pattern.RenderTransform as TransformGroup;
			if (transGroup!=null)
			{
				TransformGroup newTransformGroup=new TransformGroup();
				for (int j=0;j<transGroup.Children.Count;++j)
				{
					if (transGroup.Children[j] is RotateTransform)
					{
						RotateTransform rotateTransform=new RotateTransform(((RotateTransform)transGroup.Children[j]).Angle);
						rotateTransform.CenterX=((RotateTransform)transGroup.Children[j]).CenterX+traslate.X;
						rotateTransform.CenterY=((RotateTransform)transGroup.Children[j]).CenterY+traslate.Y;
						newTransformGroup.Children.Add(rotateTransform);
					}
					else
					  if (transGroup.Children[j] is ScaleTransform)
					{
						ScaleTransform scaleTransform=new ScaleTransform(((ScaleTransform)transGroup.Children[j]).ScaleX,((ScaleTransform)transGroup.Children[j]).ScaleY,((ScaleTransform)transGroup.Children[j]).CenterX+traslate.X,((ScaleTransform)transGroup.Children[j]).CenterY+traslate.Y);
						newTransformGroup.Children.Add(scaleTransform);
					}
				}
				geometry.Transform=newTransformGroup;
			}

			return geometry;
		}

		/// <summary>
		/// With kill set, or once the remaining force reaches zero, the push body is removed and
		/// reset; otherwise one countdown step is subtracted.
		/// </summary>
		void clearPushBody(bool kill)
		{
			if (pushBody!=null && ((pushForce.X==0 && pushForce.Y==0) || kill))
			{
				game.ActWorld.RemoveBody(pushBody);
				pushBody=null;
				pushForce=new Vector2();
				pushCountDown=new Vector2();
				return;
			}
			if (pushForce.X!=0 || pushForce.Y!=0)
			{
				pushForce-=pushCountDown;
			}
		}

		/// <summary>
		/// Converts a direction in degrees and a force into a vector in the body's rotated frame.
		/// With both scales at 1, direction 90 becomes -90, giving (0, -force); with scaleX at -1
		/// as well, direction 0 becomes -180, giving (-force, 0).
		/// </summary>
		Vector2 translateForce(int direction,int force)
		{
			scaleDegree(direction);
			if (scaleX==-1)
			{//mirror
				int delta=90-direction;
				direction+=2*delta;
				scaleDegree(direction);
			}
			if (scaleY==1)
			{//flip
				int delta=0-direction;
				direction+=2*delta;
				scaleDegree(direction);
			}
			double offset=body.Rotation;
			double effectiveAngle=direction*Math.PI/180+offset;

			return new Vector2(){ X=force*(float)Math.Cos(effectiveAngle),Y=force*(float)Math.Sin(effectiveAngle) };
		}

		/// <summary>
		/// Wraps degrees into 0 to 359, so -30 becomes 330 and 725 becomes 5.
		/// </summary>
		int scaleDegree(int degree)
		{
			degree=degree%360;
			if (degree<0)
			{
				degree+=360;
			}
			return degree;
		}
	}
}
