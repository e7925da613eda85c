// The host solves one document at a time and waits on the thread pool for the work it started.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
