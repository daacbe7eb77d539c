/*
 * Defines six gizmo kinds, numbered by declaration order: Ability zero through Other five.
 */
using System;
using Verse;

namespace ALRIVIK.Spellbook
{
	public enum MagicBookGizmoKind
	{
		Ability,
		Verb,
		Target,
		Toggle,
		Action,
		Other
	}
}
