// The game keeps global state (keyboard, Profiler, Log, singletons): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
