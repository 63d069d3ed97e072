using System.Text;

namespace FruitLink.Start
{
    /// <summary>The effects demo scene: one object for each demo script, with what it needs.</summary>
    public class EffectsScene : Scene
    {
        public override void Print(StringBuilder screen)
        {
        }
    }
}
