using Xunit;

// LogUtil and MsgUtil keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
