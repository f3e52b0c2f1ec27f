/*
 * Rewrites game methods' code for Harmony transpilers: it sends matching calls to a static
 * replacement, swaps calls for Pops that drop their arguments, or passes each load of a field
 * through a scaling method. Each helper yields instructions lazily and throws only after the last
 * one if nothing matched, so the error surfaces while Harmony patches and SafePatcher can turn the
 * owning feature off.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace ActiveCombat.Core
{
  /// <summary>
  /// Transpilers that refuse to patch anything when none of the expected calls are found,
  /// so a game update that changes a method surfaces as an error instead of as nothing.
  /// </summary>
  internal static class Transpile
  {
    public static IEnumerable<CodeInstruction> ReplaceCall(IEnumerable<CodeInstruction> instructions, string methodName, MethodInfo replacement, string patchName)
    {
      int count = 0;
      foreach (CodeInstruction instruction in instructions)
      {
        // Matches call and callvirt by name alone, so every overload with that name is redirected;
        // constructors fail the MethodInfo test.
        if (instruction.operand is MethodInfo called && called.Name == methodName && instruction.opcode.FlowControl == FlowControl.Call)
        {
          // Always a plain call to the static replacement; for an instance call, the object
          // already on the stack becomes its first argument.
          instruction.opcode = OpCodes.Call;
          instruction.operand = replacement;
          count++;
        }
        yield return instruction;
      }
      WarnIfNone(count, patchName);
    }

    public static IEnumerable<CodeInstruction> RemoveCall(IEnumerable<CodeInstruction> instructions, string methodName, int stackValues, string patchName)
    {
      int count = 0;
      foreach (CodeInstruction instruction in instructions)
      {
        if (instruction.operand is MethodInfo called && called.Name == methodName && instruction.opcode.FlowControl == FlowControl.Call)
        {
          // Keep any label (a jump target) on a Pop that still takes the instruction's place.
          CodeInstruction replacement = new CodeInstruction(OpCodes.Pop);
          replacement.labels.AddRange(instruction.labels);
          // Exception-block markers carry over too, so try and catch boundaries stay where they
          // were.
          replacement.blocks.AddRange(instruction.blocks);
          yield return replacement;
          // stackValues counts what the call consumed, instance included: obj.Method(x) needs 2,
          // giving two Pops.
          for (int i = 1; i < stackValues; i++)
            yield return new CodeInstruction(OpCodes.Pop);
          count++;
        }
        else
        {
          yield return instruction;
        }
      }
      WarnIfNone(count, patchName);
    }

    public static IEnumerable<CodeInstruction> ScaleField(IEnumerable<CodeInstruction> instructions, FieldInfo field, MethodInfo scale, string patchName)
    {
      int count = 0;
      foreach (CodeInstruction instruction in instructions)
      {
        yield return instruction;
        // The field's value is on the stack once the load has run; scale takes it and leaves its
        // result in the same place.
        if (instruction.LoadsField(field))
        {
          yield return new CodeInstruction(OpCodes.Call, scale);
          count++;
        }
      }
      WarnIfNone(count, patchName);
    }

    private static void WarnIfNone(int count, string patchName)
    {
      // Runs only once the caller has read to the end, which Harmony does while patching.
      if (count == 0)
        throw new InvalidOperationException(patchName + " found nothing to patch");
    }
  }
}
