// The engine keeps its database, logger and output callbacks in static fields: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
