// Stand-in for the host framework's vault API assembly: only the ObjID members this library
// calls. The real assembly is not served by any package registry.
namespace MFilesAPI
{
    /// <summary>
    /// Identifies one vault object by its object type and its ID.
    /// </summary>
    public class ObjID
    {
        public int Type { get; set; }
        public int ID { get; set; }
    }
}
