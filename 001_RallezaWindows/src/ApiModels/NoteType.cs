namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// State of a task; stored by name in ProjectInfo.json. New and Deleted wait in the upload
    /// queue until the server has them.
    /// </summary>
    public enum NoteType
    {
        Existing,
        New,
        Deleted
    }
}
