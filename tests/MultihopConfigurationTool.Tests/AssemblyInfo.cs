using Xunit;

// The radio's points share static owners, and the device tests share the stand-in's network, so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
