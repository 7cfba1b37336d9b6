/*
 * Adds a name and a binary save format to Tint. The name is written only when the tint is not
 * empty, so Load reads Num first to decide whether a string follows. Clone and CloneShallow both
 * return a memberwise copy.
 */
using UnityEngine;

internal class NamedTint : Tint
{
	internal string Name = string.Empty;

	public override string ToString()
	{
		return Name ?? "--null--";
	}

	internal int Save(DataFile stream)
	{
		// Num must come first because Load uses it through IsEmpty to decide whether to read a
		// Name.
		stream.WriteUShort(Num);
		if (!IsEmpty())
		{
			stream.WriteString(Name);
		}
		stream.WriteUShort(Hue);
		stream.WriteSByte(Preset);
		stream.WriteByte(Saturation);
		stream.WriteByte(Brightness);
		stream.WriteByte(MinSat);
		stream.WriteByte(Model);
		stream.WriteBool(Invert);
		return 0;
	}

	internal void Load(DataFile stream, int version)
	{
		Num = stream.ReadUShort();
		Name = (IsEmpty() ? string.Empty : stream.ReadString());
		Hue = stream.ReadUShort();
		Preset = stream.ReadSByte();
		Saturation = stream.ReadByte();
		Brightness = stream.ReadByte();
		MinSat = stream.ReadByte();
		Model = stream.ReadByte();
		Invert = stream.ReadBool();
	}

	/// <summary>
	/// Clears only the name and the empty marker; the colour fields keep their values.
	/// </summary>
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

	internal NamedTint CloneShallow()
	{
		return MemberwiseClone() as NamedTint;
	}

	internal NamedTint Clone()
	{
		return CloneShallow();
	}
}
