// stand-in for ControlThink's Z-Wave SDK: the command classes that the program asks a device for
namespace ControlThink.ZWave.CommandClasses
{
    public struct ManufacturerSpecificReport
    {
        public int ManufacturerID;
        public int ProductTypeID;
        public int ProductID;
    }

    public struct VersionReport
    {
        public byte applicationVersion;
        public byte applicationSubVersion;
    }

    public interface IManufacturerSpecific
    {
        ManufacturerSpecificReport Get();
    }

    public interface IVersion
    {
        VersionReport Get();
    }
}
