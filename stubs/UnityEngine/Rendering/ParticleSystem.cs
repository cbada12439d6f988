// Stand-in for UnityEngine's ParticleSystem (Unity is not available here): emission and main settings are kept; nothing is simulated or drawn.
namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1,
	}

	public sealed class ParticleSystem : Component
	{
		[SerializeField] private bool m_EmissionEnabled = true;
		[SerializeField] private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
		[SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
		[SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }

		/// <summary>Particles are neither simulated nor drawn here, so there is nothing to emit.</summary>
		public void Emit(int count)
		{
		}

		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxGradient startColor
			{
				get { return system.m_StartColor; }
				set { system.m_StartColor = value; }
			}

			public ParticleSystemSimulationSpace simulationSpace
			{
				get { return system.m_SimulationSpace; }
				set { system.m_SimulationSpace = value; }
			}
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public bool enabled
			{
				get { return system.m_EmissionEnabled; }
				set { system.m_EmissionEnabled = value; }
			}

			public MinMaxCurve rateOverTime
			{
				get { return system.m_RateOverTime; }
				set { system.m_RateOverTime = value; }
			}
		}

		public struct MinMaxCurve
		{
			[SerializeField] private float m_ConstantMin;
			[SerializeField] private float m_ConstantMax;

			public MinMaxCurve(float constant)
			{
				m_ConstantMin = constant;
				m_ConstantMax = constant;
			}

			public float constantMax
			{
				get { return m_ConstantMax; }
				set { m_ConstantMax = value; }
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		public struct MinMaxGradient
		{
			[SerializeField] private Color m_Color;

			public MinMaxGradient(Color color)
			{
				m_Color = color;
			}

			public Color color
			{
				get { return m_Color; }
				set { m_Color = value; }
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}
	}
}
