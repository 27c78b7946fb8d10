/*
 * Declares HeirarchyInfo, a public class with no members.
 */
namespace SharepointUpload
{
    public class HeirarchyInfo
    {
    }
}
