using Xunit;

// Logger.baseDir, AESKey and SharedProperties are static: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
