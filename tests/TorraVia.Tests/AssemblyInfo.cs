using Xunit;

// The program's services are singletons (units, plugins, device), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
