// Stand-in for the JigLibX physics library: JigLibX.Physics.Controller.
// Own code, written from the calls the game and its engine layer make.
namespace JigLibX.Physics
{
    /// <summary>
    /// Game code that applies forces. PhysicsSystem.Integrate calls UpdateController on every
    /// added controller that is enabled, once per internal sub-step, before gravity and forces act.
    /// </summary>
    public class Controller
    {
        internal bool enabled;

        public Controller()
        {
        }

        public void EnableController()
        {
            enabled = true;
        }

        public void DisableController()
        {
            enabled = false;
        }

        public virtual void UpdateController(float dt)
        {
        }
    }
}
