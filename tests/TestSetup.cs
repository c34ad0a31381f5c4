// The tests share the engine stand-in's static state (Runtime, PlayerPrefs, the analytics stand-ins): one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
