namespace PCSharpIDE
{
    /// <summary>
    /// Deletes the files that Args["file"] names
    /// </summary>
    public class DelAction : ActionInfo
    {
        public DelAction() : base("delete", "file") { }
    }
}
