/*
 * Holds a row and column number pair with no bounds check.
 */
namespace ObneLin.Models
{
    public class Cella
    {
        public int nRiga { get; set; }
        public int nColonna { get; set; }
    }
}
