// The tests share one site, one database and its settings table: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
