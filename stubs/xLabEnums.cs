// Stand-in for the maker's xLab.Enums library: the enums the models and the wizard use.
namespace xLab.Enums
{
    /// <summary>The edit state of a Dto.</summary>
    public enum eStatus
    {
        Unchanged = 0,
        kModified,
        Updated,
        Changed,
        eInserted,
    }

    /// <summary>devices.dev_type (the number is stored).</summary>
    public enum kvDeviceType
    {
        ePortal = 0,
        eReferenceLab = 1,
        ePrinter = 2,
        eSmtp = 3,
        eFax = 4,
        eInstrument = 10,   // an analyser or the 'Scanner': not an output device
    }

    /// <summary>soutlist.so_outtype / ooutlist.oo_outtype.</summary>
    public enum OutType
    {
        eAuto = 0,
        eManual = 1,
    }

    /// <summary>soutlist.so_rpttype / ooutlist.oo_rpttype.</summary>
    public enum OutRptType
    {
        eAll = 0,
    }
}
