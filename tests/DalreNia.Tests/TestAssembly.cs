using Xunit;

// Some tests set process-wide state (WebRequest.DefaultWebProxy, stand-in servers), so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
