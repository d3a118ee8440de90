using EditorDefinition;
using MachineDefinition;

namespace SignalPatternEditor
{
    /// <summary>
    /// Plug-in editor whose loadEditor opens a SignalPatternWPFEditor for the given machine.
    /// </summary>
    public class SignalPatternManager : AbstractEditor
    {

        public SignalPatternManager()
            : base()
        {
            // Editing-class tag "SignalMachine", which SignalPatternAM names for its machine types.
            edditingClass = "SignalMachine";
        }

        public override IEditor loadEditor(IAbstractMachine editedAM)
        {
            return new SignalPatternWPFEditor(editedAM);
        }
    }
}
