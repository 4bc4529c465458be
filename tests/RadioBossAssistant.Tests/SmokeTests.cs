using Xunit;
namespace RadioBossAssistant.Tests {
public class SmokeTests { [Fact] public void Builds() { Assert.NotNull(SdlEvent.NewDefault()); } }
}
