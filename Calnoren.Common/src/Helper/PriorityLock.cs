/*
 * Holds a private SpinWait value and a public Test method whose body is empty.
 */
using System.Threading;

namespace Calnoren.Common.Helper
{
    public class PriorityLock
    {
        private SpinWait SpinWait = new SpinWait();

        public void Test()
        { }
    }
}
