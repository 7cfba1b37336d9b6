using UnityEngine;

internal class NamedTint : Tint
{
	internal string Name = string.Empty;

	public override string ToString()
	{
		return Name ?? "--null--";
	}

	/// <summary>
	/// The name is written only for a set tint; Load relies on the number read first to know
	/// whether a name follows.
	/// </summary>
	internal int Save(BinaryStream stream)
	{
		stream.ddt(Num);
		if (!IsEmpty())
		{
			stream.dec(Name);
		}
		stream.ddt(Hue);
		stream.dea(Preset);
		stream.ddz(Saturation);
		stream.ddz(Brightness);
		stream.ddz(MinSat);
		stream.ddz(Model);
		stream.ddw(Invert);
		return 0;
	}

	internal void Load(BinaryStream stream, int version)
	{
		Num = stream.ddd();
		// An empty tint has no name in the stream, so reading one here would misalign every later
		// field.
		Name = (IsEmpty() ? string.Empty : stream.ddl());
		Hue = stream.ddd();
		Preset = stream.ddk();
		Saturation = stream.ddj();
		Brightness = stream.ddj();
		MinSat = stream.ddj();
		Model = stream.ddj();
		Invert = stream.ddg();
	}

	internal void Reset()
	{
		Name = string.Empty;
		ResetNum();
	}

	internal void CopyFrom(NamedTint other)
	{
		base.CopyFrom(other);
		Name = other.Name;
	}

	/// <summary>
	/// The Name reference is shared with the clone; only the value fields are copied independently.
	/// </summary>
	internal NamedTint CloneShallow()
	{
		return MemberwiseClone() as NamedTint;
	}

	internal NamedTint Clone()
	{
		return CloneShallow();
	}
}
