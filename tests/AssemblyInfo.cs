using Xunit;

// The stand-in's repository lives for the whole run; tests run one at a time so that the
// site's shared items are read and written in a fixed order.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
