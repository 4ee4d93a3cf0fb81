using Xunit;

// The engine stand-in is one static scene, and several tests bind UDP 9300: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
