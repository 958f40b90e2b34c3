// Stand-in for the sheet-set interop (ACSMCOMPONENTS24Lib): the base interface of the repo's IAcSmComponent; no member is called.
namespace ACSMCOMPONENTS24Lib
{
    public interface IAcSmPersist
    {
    }
}
