using Xunit;

// LogHelper keeps one log per process and the Reader switches RED.Mode for the process, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
