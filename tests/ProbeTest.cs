using Xunit;
public class ProbeTest { [Fact] public void Runs() { Assert.Equal(4, 2 + 2); } }
