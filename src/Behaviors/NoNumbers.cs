namespace ObneLin.Behaviors
{
    /// <summary>
    /// Drops every digit typed or pasted into the entry.
    /// </summary>
    public class NoNumbers : FiltroCaratteriBehavior
    {
        protected override bool Tieni(char c) => !char.IsDigit(c);
    }
}
