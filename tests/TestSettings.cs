// The service's pipe, settings folder and firewall stand-in are one per process, so test classes
// run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
