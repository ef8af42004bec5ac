namespace Autodesk.Storage.Client.Entities
{
    /// <summary>
    /// The state of one part, as a failed completion reports it. Only an Ok part is kept.
    /// </summary>
    public enum PartStatus
    {
        Invalid,

        Ok
    }
}
