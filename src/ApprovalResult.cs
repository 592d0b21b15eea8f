/*
 * Four outcomes an approval can have: none, approved, rejected or error.
 */
namespace PointManagement
{
    public enum ApprovalResult
    {
        None,
        Approved,
        Rejected,
        Error
    }
}
