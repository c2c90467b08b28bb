/*
 * Counter sample code. The MSTest path test rewrites Reset's body by line position.
 */
namespace Counter
{
    public class Counter
    {
        public int Count { get; private set; }

        public void Increment()
        {
            Count++;
        }

        public void Reset()
        {
            Count = 0;
        }
    }
}
