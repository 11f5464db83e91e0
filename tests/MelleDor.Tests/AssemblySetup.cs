using Xunit;

// The app keeps its state in statics (culture, active account, data folder), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
