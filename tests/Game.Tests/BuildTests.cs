using Xunit;

public class BuildTests
{
	[Fact]
	public void Builds ()
	{
		Assert.True (true);
	}
}
