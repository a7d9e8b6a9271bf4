namespace ObneLin.Behaviors
{
    /// <summary>
    /// Keeps only digits in the entry: any other character typed or pasted is dropped.
    /// </summary>
    public class PlainNumericEntryBehavior : FiltroCaratteriBehavior
    {
        protected override bool Tieni(char c) => char.IsDigit(c);
    }
}
