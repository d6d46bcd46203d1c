using Xunit;
namespace FighterGame.Tests
{
    public class Probe
    {
        [Fact]
        public void Audio()
        {
            var a = new FighterGame.AudioMaster();
            a.PlaySE("beep");
        }
    }
}
