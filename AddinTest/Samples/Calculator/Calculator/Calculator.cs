/*
 * Production code of the Calculator sample. The job tests rewrite its method bodies by line
 * position.
 */
namespace Calculator
{
    public class Calculator
    {
        public int Add(int a, int b)
        {
            return a + b;
        }

        public int Subtract(int a, int b)
        {
            return a - b;
        }
    }
}
