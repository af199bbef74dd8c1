// Stand-in for the ASCOM Platform's focuser interface: only the members that its callers use.
namespace ASCOM.Interface
{
    public interface IFocuser
    {
        bool Absolute { get; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        bool IsMoving { get; }
        bool Link { get; set; }
        int MaxIncrement { get; }
        int MaxStep { get; }
        string Name { get; }
        int Position { get; }
        double StepSize { get; }
        bool TempComp { get; set; }
        bool TempCompAvailable { get; }
        double Temperature { get; }
        void Halt();
        void Move(int value);
        void SetupDialog();
    }
}

namespace ASCOM
{
    /// <summary>Stand-in for the ASCOM Platform's exception for a property that a driver lacks.</summary>
    public class PropertyNotImplementedException : System.Exception
    {
        public PropertyNotImplementedException(string property, bool accessorSet)
            : base("Property " + property + (accessorSet ? " write" : " read") + " is not implemented in this driver.")
        {
        }
    }
}
