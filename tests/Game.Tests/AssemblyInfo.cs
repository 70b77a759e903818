using Xunit;

// The engine stand-in's state is static: the tests run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]
