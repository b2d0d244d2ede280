using Xunit;

// The application keeps its current data source and dialogs' console in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
