using Xunit;

// The scripts share the scene, Time and statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
