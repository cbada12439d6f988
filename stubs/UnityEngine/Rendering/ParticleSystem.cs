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
		[SerializeField] private bool emitting = true;
		[SerializeField] private MinMaxCurve rate = new MinMaxCurve(10f);
		[SerializeField] private MinMaxGradient initialColor = new MinMaxGradient(Color.white);
		[SerializeField] private ParticleSystemSimulationSpace space = ParticleSystemSimulationSpace.Local;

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
				get { return system.initialColor; }
				set { system.initialColor = value; }
			}

			public ParticleSystemSimulationSpace simulationSpace
			{
				get { return system.space; }
				set { system.space = value; }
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
				get { return system.emitting; }
				set { system.emitting = value; }
			}

			public MinMaxCurve rateOverTime
			{
				get { return system.rate; }
				set { system.rate = value; }
			}
		}

		/// <summary>
		/// Both ends take the constant, but only constantMax is exposed; Unity's MinMaxCurve also
		/// has constant, constantMin, curves and a mode.
		/// </summary>
		public struct MinMaxCurve
		{
			[SerializeField] private float minValue;
			[SerializeField] private float maxValue;

			public MinMaxCurve(float constant)
			{
				minValue = constant;
				maxValue = constant;
			}

			public float constantMax
			{
				get { return maxValue; }
				set { maxValue = value; }
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		/// <summary>
		/// Unity's MinMaxGradient also has colorMin, colorMax, gradients and a mode; this stub
		/// keeps one colour.
		/// </summary>
		public struct MinMaxGradient
		{
			[SerializeField] private Color tint;

			public MinMaxGradient(Color color)
			{
				tint = color;
			}

			public Color color
			{
				get { return tint; }
				set { tint = value; }
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}
	}
}
