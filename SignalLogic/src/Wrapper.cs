/*
 * SignalLogicWrapper is the serializable description of a signal-driven machine. It holds the
 * machine's variables with their initial values, the signals it sends and accepts, its states with
 * the code for each accepted signal, the first state and the initially sent signals. Serialization
 * is custom: GetObjectData writes the base-class identity fields and this class's own fields under
 * string keys, and the internal constructor reads the same keys back, so the two must stay in
 * step. State, SignalCode, RealSignal, SignalPattern, SignalPart and Variable are serializable
 * holders, and SignalPattern also turns its parts into a visible object through IGraphicMachine.
 */
using GraphicIO;
using MachineDefinition;
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace SignalLogic
{
    [Serializable]
    public class SignalLogicWrapper : MachineLogicWrapper
    {
        private Variable<string>[] stringVars;
        public Variable<string>[] StringVars
        {
            get { return stringVars; }
            set { stringVars = value; }
        }
        private Variable<int>[] intVars;
        public Variable<int>[] IntVars
        {
            get { return intVars; }
            set { intVars = value; }
        }
        private RealSignal[] sentSignals;
        public RealSignal[] SentSignals
        {
            get { return sentSignals; }
            set { sentSignals = value; }
        }
        private RealSignal[] acceptedSignals;
        public RealSignal[] AcceptedSignals
        {
            get { return acceptedSignals; }
            set { acceptedSignals = value; }
        }
        private State[] program;
        public State[] Program
        {
            get { return program; }
            set { program = value; }
        }
        private int firstSate;
        public int FirstSate
        {
            get { return firstSate; }
            set { firstSate = value; }
        }
        private int[] initSentSignals;
        public int[] InitSentSignals
        {
            get { return initSentSignals; }
            set { initSentSignals = value; }
        }

        public SignalLogicWrapper() : base()
        {
        }

        /// <summary>
        /// The base-class values MachineID, AbstrackMachineID, AdditionalParts and Episode are
        /// written here as well. This class's deserialization constructor restores them itself,
        /// because it calls only the parameterless base constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", MachineID);
            info.AddValue("abstractMachineID", AbstrackMachineID);
            info.AddValue("additionalParts", AdditionalParts);
            info.AddValue("episode", Episode);

            info.AddValue("stringVars", stringVars);
            info.AddValue("intVars", intVars);
            info.AddValue("sentSignals", sentSignals);
            info.AddValue("acceptedSignals", acceptedSignals);
            info.AddValue("program", program);
            // The key spelling must match the reading side exactly; "firstSate" appears the same
            // way in both places, and renaming it on only one side makes loading fail.
            info.AddValue("firstSate", firstSate);
            info.AddValue("initSentSignals", initSentSignals);
        }

        /// <summary>
        /// Every key read here must have been written by GetObjectData; a missing key makes
        /// GetValue throw SerializationException, and a stored value of another type fails the
        /// cast.
        /// </summary>
        internal SignalLogicWrapper(SerializationInfo info, StreamingContext ctxt) : base()
        {
            MachineID = (Guid)info.GetValue("ID", typeof(Guid));
            AbstrackMachineID = (Guid)info.GetValue("abstractMachineID", typeof(Guid));
            Episode = (string)info.GetValue("episode", typeof(string));
            AdditionalParts = (MachineLogicWrapper[])info.GetValue("additionalParts", typeof(MachineLogicWrapper[]));

            stringVars = (Variable<string>[])info.GetValue("stringVars", typeof(Variable<string>[]));
            intVars = (Variable<int>[])info.GetValue("intVars", typeof(Variable<int>[]));
            sentSignals = (RealSignal[])info.GetValue("sentSignals", typeof(RealSignal[]));
            acceptedSignals = (RealSignal[])info.GetValue("acceptedSignals", typeof(RealSignal[]));
            program = (State[])info.GetValue("program", typeof(State[]));
            firstSate = (int)info.GetValue("firstSate", typeof(int));
            initSentSignals = (int[])info.GetValue("initSentSignals", typeof(int[]));
        }
    }

    /// <summary>
    /// A named state holding the SignalCode entries it reacts to.
    /// </summary>
    [Serializable]
    public class State
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private SignalCode[] acceptedSignals;
        public SignalCode[] AcceptedSignals
        {
            get { return acceptedSignals; }
            set { acceptedSignals = value; }
        }

        public State(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// Links an accepted signal, by SignalID, to its code text and to NumberOfStateToSet; the
    /// properties are plain storage without checks.
    /// </summary>
    [Serializable]
    public class SignalCode
    {
        private string code;
        public string Code
        {
            get { return code; }
            set { code = value; }
        }
        private int numberOfStateToSet;
        public int NumberOfStateToSet
        {
            get { return numberOfStateToSet; }
            set { numberOfStateToSet = value; }
        }
        private int signalId;
        public int SignalID
        {
            get { return signalId; }
            set { signalId = value; }
        }
    }

    /// <summary>
    /// Pairs a signal name with the pattern that defines its look.
    /// </summary>
    [Serializable]
    public class RealSignal
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private SignalPattern definition;
        public SignalPattern Definition
        {
            get { return definition; }
            set { definition = value; }
        }

        public RealSignal(string name)
        {
            this.name = name;
        }
    }

    [Serializable]
    public class SignalPattern
    {
        private SignalPart[] simplePartsOfSignal;
        public SignalPart[] SimplePartsOfSignal
        {
            get { return simplePartsOfSignal; }
            set { simplePartsOfSignal = value; }
        }

        /// <summary>
        /// convertToVisible returns the visual form of the parts and reports their positions
        /// through the out parameter; both go, together with the name, into a new VisibleInWorld on
        /// every call.
        /// </summary>
        public VisibleInWorld PutIntoRealWorld(string name, IGraphicMachine realWorldComunicator)
        {
            Point[] relativePositionsOfParts;
            return new VisibleInWorld(name, realWorldComunicator.convertToVisible(simplePartsOfSignal, out relativePositionsOfParts), relativePositionsOfParts);
        }
    }

    [Serializable]
    public class SignalPart : VisibleObject
    {
        private Shape visible;
        public Shape Visible
        {
            get { return visible; }
            set { visible = value; }
        }
        private Paint visibleColor;
        public Paint VisibleColor
        {
            get { return visibleColor; }
            set { visibleColor = value; }
        }

        private Point rotationCenter;
        public Point RotationCenter
        {
            get { return rotationCenter; }
            set { rotationCenter = value; }
        }

        private double angle;
        public double Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        public SignalPart(Shape visible, Paint visibleColor, Point rotationCenter, double angle) : base()
        {
            this.visible = visible;
            this.visibleColor = visibleColor;
            this.rotationCenter = rotationCenter;
            this.angle = angle;
        }
    }

    /// <summary>
    /// This non-generic base holds only the name, giving variables of different content types a
    /// common type.
    /// </summary>
    [Serializable]
    public class Variable
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }

    [Serializable]
    public class Variable<T> : Variable
    {
        /// <summary>
        /// Stores the name and the initial content; the InicialValue setter replaces that content
        /// later.
        /// </summary>
        public Variable(string name, T content)
        {
            this.Name = name;
            this.content = content;
        }

        private T content;
        public T InicialValue
        {
            get { return content; }
            set { content = value; }
        }
    }
}
