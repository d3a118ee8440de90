namespace MachineDefinition
{
    /// <summary>
    /// Abstract machine whose graphic side can take further parts.
    /// </summary>
    public interface IGraphicAbstractMachine : IAbstractMachine
    {
        /// <summary>
        /// Metoda, která umožní nastavit ke grafické části stoje další
        /// grafickou část
        /// </summary>
        /// <param name="newAddPart">Nový stroj</param>
        void setAdditionalPart(IAbstractMachine newAddPart);
    }
}
