// Stand-in for Unity's engine (UnityEngine): Behaviour (a component that can be enabled or disabled).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                EnabledChanged();
            }
        }

        // MonoBehaviour turns this into OnEnable/OnDisable.
        internal virtual void EnabledChanged()
        {
        }
    }
}
