// Stand-in for the SuperDog dongle library (the vendor's licence dongle API is not available here).
// Holds only what AuthorityCheck calls; there is no dongle, so Login always refuses.
using System;

namespace SuperDog
{
    public enum DogStatus
    {
        StdOK = 0,
        NotLoggedIn = 7,
        DogNotFound = 33,
    }

    public class DogFeature
    {
        public DogFeature(int feature) { Feature = feature; }

        public int Feature { get; }
    }

    public class Dog : IDisposable
    {
        public Dog(DogFeature feature) { }

        public DogStatus Login(string vendorCode, string scope) => DogStatus.DogNotFound;

        public void Dispose() { }
    }
}
