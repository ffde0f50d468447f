namespace EvsaNex.Core.Graphics;

/// <summary>The step kinds of the upscaling guide.</summary>
public enum UpscalingStepKind
{
	/// <summary>The pieces needed, spelt out.</summary>
	Pieces,

	/// <summary>A table of settings, recommended row marked.</summary>
	Table,

	/// <summary>What to download and unpack.</summary>
	Sources,

	/// <summary>Into ATS's installation folder.</summary>
	Install,

	/// <summary>The driver's own preset.</summary>
	Preset,

	/// <summary>The Snowy Moon shader variant.</summary>
	SnowyMoon,

	/// <summary>A scale setting.</summary>
	Scale,

	/// <summary>The OptiScaler download.</summary>
	OptiScaler,

	/// <summary>The DLSS model files.</summary>
	DlssModel,

	/// <summary>Verify the installation.</summary>
	Verify,

	/// <summary>Frame generation.</summary>
	FrameGeneration,

	/// <summary>CPU or GPU bound.</summary>
	CpuOrGpu,

	/// <summary>Troubleshooting.</summary>
	Trouble,
}
