using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace ActiveCombat.Core
{
  /// <summary>Puts a patch class under the feature named on it rather than in the core.</summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  internal sealed class FeatureAttribute : Attribute
  {
    public FeatureAttribute(string name) { Name = name; }
    public string Name { get; }
  }

  /// <summary>
  /// Ties each patch to the feature it makes up and keeps a game update from turning them all off.
  /// It patches by hand rather than through PatchAll, so that a feature whose patch will not patch,
  /// names a member the game no longer has or goes wrong is turned off on its own instead of taking
  /// the other features with it. A core patch that fails turns the whole mod off.
  /// </summary>
  internal static class SafePatcher
  {
    private const string DebugSection = "Debug";
    private const string DisabledFeaturesKey = "DisabledFeatures";
    private static readonly Assembly OurAssembly = typeof(SafePatcher).Assembly;
    /// <summary>
    /// Found by name and compared against each patch method, to tell the guard apart from the
    /// feature patches.
    /// </summary>
    private static readonly MethodInfo GuardMethod = AccessTools.Method(typeof(SafePatcher), nameof(Guard));

    // Which feature each patch class belongs to; null for the core ones.
    private static readonly Dictionary<Type, string?> Owners = new Dictionary<Type, string?>();

    // The patch classes of each feature.
    private static readonly Dictionary<string, List<Type>> Features = new Dictionary<string, List<Type>>();

    /// <summary>
    /// Features that are off: turned off in the config, failed to patch, or stopped by the guard.
    /// </summary>
    private static readonly HashSet<string> Off = new HashSet<string>();
    /// <summary>
    /// Method bodies read once are kept here, so a body reached by several patch classes is decoded
    /// only once.
    /// </summary>
    private static readonly Dictionary<MethodBase, List<MethodBase>> Callees = new Dictionary<MethodBase, List<MethodBase>>();
    /// <summary>
    /// Two-byte opcodes are keyed as 0xFE00 or'd with their second byte, which is the same key
    /// MemberTokens builds.
    /// </summary>
    private static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes).GetFields(BindingFlags.Static | BindingFlags.Public)
      .Select(field => (OpCode)field.GetValue(null)!)
      .ToDictionary(code => code.Value, code => code);

    private static Harmony? _harmony;
    private static ManualLogSource? _log;
    public static bool ModEnabled { get; private set; }

    /// <summary>Whether a feature is running and guarded; always false once the mod is off.</summary>
    public static bool IsOn(string feature) => ModEnabled && Features.ContainsKey(feature) && !Off.Contains(feature);

    /// <summary>
    /// Returns false when a core patch fails. In that case every patch of this Harmony instance has
    /// been taken off again.
    /// </summary>
    public static bool PatchAll(Harmony harmony, ConfigFile config, ManualLogSource log)
    {
      _harmony = harmony;
      _log = log;

      // Sort the patch classes into the core and the features named on them.
      List<Type> core = new List<Type>();
      foreach (Type type in AccessTools.GetTypesFromAssembly(OurAssembly))
      {
        // Only classes that carry HarmonyPatch themselves count. Nested types are reached through
        // their outer class.
        if (!type.IsDefined(typeof(HarmonyPatch), inherit: false))
          continue;
        string? feature = type.GetCustomAttribute<FeatureAttribute>()?.Name;
        Owners[type] = feature;
        if (feature == null)
          core.Add(type);
        else if (Features.TryGetValue(feature, out List<Type>? members))
          members.Add(type);
        else
          Features[feature] = new List<Type> { type };
      }
      // Read only after the features are known, since the setting's description lists them.
      HashSet<string> disabled = ReadDisabledFeatures(config);

      // A core patch that fails turns the whole mod off.
      foreach (Type type in core)
      {
        if (!TryPatch(type, out string? reason))
        {
          TurnModOff(type.Name + " couldn't be patched (" + reason + ")");
          return false;
        }
      }
      // From here on the core is in place, and a failure turns off only the feature it belongs to.
      ModEnabled = true;

      foreach (KeyValuePair<string, List<Type>> feature in Features)
      {
        if (disabled.Contains(feature.Key))
        {
          // Say so even when off, so the log explains a feature that is missing.
          Off.Add(feature.Key);
          _log.LogInfo("Feature \"" + feature.Key + "\" is off: turned off in the config.");
          continue;
        }
        foreach (Type type in feature.Value)
        {
          if (!TryPatch(type, out string? reason))
          {
            Off.Add(feature.Key);
            // Includes the feature's classes patched before the failing one, so a feature is
            // either whole or off.
            Unpatch(feature.Value);
            _log.LogError("Feature \"" + feature.Key + "\" is off: " + type.Name + " couldn't be patched (" + reason
              + "). The game may have changed; the rest of the mod still works.");
            break;
          }
        }
      }
      // Added last, so only methods still patched get a guard. Features that were turned off have
      // already been removed.
      AddGuards();
      return true;
    }

    private static HashSet<string> ReadDisabledFeatures(ConfigFile config)
    {
      HashSet<string> disabled = new HashSet<string>();
      // With no features, the Debug setting is never bound.
      if (Features.Count == 0)
        return disabled;
      string names = string.Join(", ", Features.Keys);
      ConfigEntry<string> setting = config.Bind(DebugSection, DisabledFeaturesKey, "",
        "For testing: features to turn off, separated by commas. Leave empty to play normally. Features: " + names + ".");
      foreach (string entry in setting.Value.Split(','))
      {
        string name = entry.Trim();
        if (name.Length == 0)
          continue;
        // Names match regardless of case but are stored as registered, so Off and IsOn see the
        // exact key.
        string? feature = Features.Keys.FirstOrDefault(key => string.Equals(key, name, StringComparison.OrdinalIgnoreCase));
        if (feature != null)
          disabled.Add(feature);
        else
          _log.LogWarning("DisabledFeatures: there is no feature called \"" + name + "\". Features: " + names + ".");
      }
      return disabled;
    }

    private static bool TryPatch(Type type, out string? reason)
    {
      try
      {
        // The returned list holds the methods that were patched; when there are any, the patch class's
        // own code is checked for members the game no longer has.
        IList<MethodInfo>? patched = _harmony!.CreateClassProcessor(type).Patch();
        // When Harmony patched nothing, the class's code is not searched.
        reason = patched is { Count: > 0 } ? FindMissingMember(type) : null;
        if (reason != null)
          Unpatch(new List<Type> { type });
        return reason == null;
      }
      catch (Exception exception)
      {
        reason = Describe(exception);
        return false;
      }
    }

    /// <summary>Why a patch class's code can't run: the first member it, or the mod's code it calls, refers to that can't be resolved.</summary>
    private static string? FindMissingMember(Type type)
    {
      // Start from every method and constructor of the patch class and the types nested in it.
      Stack<MethodBase> pending = new Stack<MethodBase>();
      // Outermost(t) == type also matches the patch class itself.
      foreach (Type nested in AccessTools.GetTypesFromAssembly(OurAssembly).Where(t => Outermost(t) == type))
      {
        foreach (MethodBase method in nested.GetMethods(AccessTools.allDeclared))
          pending.Push(method);
        foreach (MethodBase method in nested.GetConstructors(AccessTools.allDeclared))
          pending.Push(method);
      }
      HashSet<MethodBase> visited = new HashSet<MethodBase>();
      while (pending.Count > 0)
      {
        MethodBase method = pending.Pop();
        // Skips methods already searched, which also ends recursion between the mod's methods.
        if (!visited.Add(method))
          continue;
        // Only reads that succeed are cached. A failing method is read again when another class
        // reaches it.
        if (!Callees.TryGetValue(method, out List<MethodBase>? callees))
        {
          callees = ReadCallees(method, out string? error);
          if (error != null)
            return method.DeclaringType?.Name + "." + method.Name + " uses something the game no longer has (" + error + ")";
          Callees[method] = callees;
        }
        foreach (MethodBase callee in callees!)
          pending.Push(callee);
      }
      return null;
    }

    /// <summary>The members a method body refers to, or, when one of them is not there, why.</summary>
    private static List<MethodBase>? ReadCallees(MethodBase method, out string? reason)
    {
      reason = null;
      List<MethodBase> callees = new List<MethodBase>();
      // Abstract methods and methods without a body have no IL and refer to nothing.
      byte[]? code = method.IsAbstract ? null : method.GetMethodBody()?.GetILAsByteArray();
      if (code == null)
        return callees;
      // The generic context lets tokens that name the method's own type or method parameters
      // resolve. It stays null when there is none.
      Type[] classArguments = method.DeclaringType is { IsGenericType: true } declaring ? declaring.GetGenericArguments() : null!;
      Type[] methodArguments = method.IsGenericMethod ? method.GetGenericArguments() : null!;
      try
      {
        foreach (int token in MemberTokens(code))
        {
          // Throws when the member named by the token can't be found in the game. That is how a
          // changed game is detected here.
          MemberInfo member = method.Module.ResolveMember(token, classArguments, methodArguments);
          // Only the mod's own code is followed further.
          if (member is MethodBase called && called.DeclaringType?.Assembly == OurAssembly)
            callees.Add(called is MethodInfo { IsGenericMethod: true } generic ? generic.GetGenericMethodDefinition() : called);
          // A type of the mod's own that is referred to runs its static initializer, so that is followed too.
          if ((member as Type ?? member.DeclaringType) is { } declaringType
            && declaringType.Assembly == OurAssembly
            && declaringType.TypeInitializer != null)
            callees.Add(declaringType.TypeInitializer);
        }
      }
      catch (Exception exception)
      {
        reason = Describe(exception);
        return null;
      }
      return callees;
    }

    /// <summary>The metadata token of each member a method body refers to.</summary>
    private static IEnumerable<int> MemberTokens(byte[] il)
    {
      // Steps opcode by opcode. A 0xFE byte starts a two-byte opcode.
      int position = 0;
      while (position < il.Length)
      {
        short value = il[position++];
        if (value == 0xFE)
          value = (short)(0xFE00 | il[position++]);
        OpCode code = OpCodesByValue[value];
        switch (code.OperandType)
        {
          case OperandType.InlineField:
          case OperandType.InlineMethod:
          // ldtoken can name a field, a method or a type, so its token is returned too.
          case OperandType.InlineTok:
          case OperandType.InlineType:
            yield return BitConverter.ToInt32(il, position);
            position += 4;
            break;
          case OperandType.ShortInlineBrTarget:
          case OperandType.ShortInlineI:
          case OperandType.ShortInlineVar:
            position += 1;
            break;
          case OperandType.InlineVar:
            position += 2;
            break;
          case OperandType.InlineI8:
          case OperandType.InlineR:
            position += 8;
            break;
          case OperandType.InlineSwitch:
            // A 4-byte count followed by that many 4-byte targets. For example, 3 targets skip 4 +
            // 12 = 16 bytes.
            position += 4 + BitConverter.ToInt32(il, position) * 4;
            break;
          case OperandType.InlineNone:
            break;
          // The rest of the operands (branch targets, int32, float32, strings, signatures) are 4
          // bytes and name no member.
          default:
            position += 4;
            break;
        }
      }
    }

    private static void Unpatch(List<Type> types)
    {
      // Copied, because unpatching changes the set of patched methods.
      foreach (MethodBase original in _harmony!.GetPatchedMethods().ToList())
      {
        foreach (MethodInfo patch in OurPatches(original).ToList())
        {
          // A patch method in a nested type counts for its outer patch class.
          if (types.Contains(Outermost(patch.DeclaringType)))
            _harmony.Unpatch(original, patch);
        }
        // Leave the guard on methods we still patch, and take it off the ones with no patch of ours left.
        if (OurPatches(original).All(patch => patch == GuardMethod))
          _harmony.Unpatch(original, GuardMethod);
      }
    }

    /// <summary>Which of our own patch methods sit on a method, as a finalizer, prefix, postfix or transpiler.</summary>
    private static IEnumerable<MethodInfo> OurPatches(MethodBase original)
    {
      // Null when nothing is patched on the method. The result is then empty.
      HarmonyLib.Patches? info = Harmony.GetPatchInfo(original);
      // Only this Harmony instance's patches are counted. Other mods' patches on the same method
      // are ignored.
      return info?.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers)
        .Where(patch => patch.owner == _harmony!.Id).Select(patch => patch.PatchMethod) ?? Array.Empty<MethodInfo>();
    }

    /// <summary>
    /// Adds a guard to each method the mod patches, so a game update that breaks one reports itself
    /// and turns off what it belongs to rather than surfacing as errors. The methods Jotunn patches
    /// are left to it.
    /// </summary>
    private static void AddGuards()
    {
      foreach (MethodBase original in _harmony!.GetPatchedMethods().ToList())
      {
        if (WrappedByJotunn(original))
          continue;
        try
        {
          // A finalizer sees any exception thrown by the method, including exceptions from the
          // other patches on it.
          _harmony.Patch(original, finalizer: new HarmonyMethod(GuardMethod));
        }
        catch (Exception exception)
        {
          _log!.LogWarning("Couldn't guard " + original.DeclaringType?.Name + "." + original.Name
            + " (" + Describe(exception) + "); a game update that breaks it will show up as errors instead.");
        }
      }
    }

    /// <summary>Methods of the object database and the network scene that Jotunn patches itself.</summary>
    private static bool WrappedByJotunn(MethodBase method) =>
      method.DeclaringType == typeof(ObjectDB) && (method.Name == "Awake" || method.Name == "CopyOtherDB" || method.Name == "UpdateRegisters")
      || method.DeclaringType == typeof(ZNetScene) && method.Name == "Awake";

    private static Exception? Guard(Exception? __exception, MethodBase __originalMethod)
    {
      // Only missing members and types that fail to load are handled. Every other exception is
      // passed on unchanged, and so is every exception once the mod is off.
      if (!ModEnabled || Innermost(__exception!) is not (MissingMemberException or TypeLoadException))
        return __exception;
      HashSet<string> failing = FindOwners(__exception!, __originalMethod, out bool core);
      // A failure in a core patch turns the whole mod off, and the exception is swallowed.
      if (core)
      {
        TurnModOff(Describe(__exception!));
        return null;
      }
      // A failure that can't be traced to any feature is passed on.
      if (failing.Count == 0)
        return __exception;
      foreach (string feature in failing)
      {
        // More than one guard can fire for one failure; only the first says anything and removes the patches.
        if (Off.Add(feature))
        {
          _log!.LogError("Feature \"" + feature + "\" is off: " + Describe(__exception!)
            + ". The game may have changed; the rest of the mod still works.");
          List<Type> types = Features[feature];
          // Taken off on the game's thread, not from inside the failing call.
          ThreadingHelper.Instance.StartSyncInvoke(() => Unpatch(types));
        }
      }
      // Returning null from a finalizer swallows the exception.
      return null;
    }

    /// <summary>Which features a failure belongs to, found in the mod's own frames or on the patches of the method that failed.</summary>
    private static HashSet<string> FindOwners(Exception exception, MethodBase original, out bool core)
    {
      HashSet<string> features = new HashSet<string>();
      core = false;
      bool seenOurFrames = false;
      // The first frame of the mod's own that lies in a registered patch class decides.
      foreach (StackFrame frame in new StackTrace(exception, false).GetFrames() ?? Array.Empty<StackFrame>())
      {
        // The frame's method counts for its outermost type, so nested helpers count for their
        // patch class.
        Type? frameType = Outermost(frame.GetMethod()?.DeclaringType);
        if (frameType == null || frameType.Assembly != OurAssembly)
          continue;
        seenOurFrames = true;
        if (Owners.TryGetValue(frameType, out string? owner))
        {
          core = owner == null;
          if (!core)
            features.Add(owner!);
          return features;
        }
      }
      // None of the mod's frames are on the stack, so the failure is the game's own. Nothing is
      // blamed, and Guard passes the exception on.
      if (!seenOurFrames)
        return features;
      // Frames of the mod's own but none in a patch class: blame the patches on the method that failed.
      foreach (MethodInfo patch in OurPatches(original))
      {
        if (patch == GuardMethod)
          continue;
        // Only registered patch classes are blamed.
        if (!Owners.TryGetValue(Outermost(patch.DeclaringType)!, out string? owner))
          continue;
        if (owner == null)
          core = true;
        else
          features.Add(owner);
      }
      return features;
    }

    private static void TurnModOff(string reason)
    {
      bool wasRunning = ModEnabled;
      ModEnabled = false;
      _log!.LogError("The mod is off: " + reason + ". The game may have changed; wait for an update of this mod.");
      // Taken off on the game's thread once the mod was running; before that it is taken off here.
      if (wasRunning)
        ThreadingHelper.Instance.StartSyncInvoke(_harmony!.UnpatchSelf);
      else
        _harmony!.UnpatchSelf();
    }

    private static Type? Outermost(Type? type)
    {
      while (type?.DeclaringType != null)
        type = type.DeclaringType;
      return type;
    }

    /// <summary>The exception at the bottom of a chain; reflection and compiled lambdas wrap the real one.</summary>
    private static Exception Innermost(Exception exception)
    {
      while (exception?.InnerException != null)
        exception = exception.InnerException;
      return exception!;
    }

    private static string Describe(Exception exception)
    {
      exception = Innermost(exception);
      // Only the first line of the message is kept, so each failure logs as a single line.
      string message = exception.Message.Split('\n')[0].Trim();
      return exception.GetType().Name + ": " + message;
    }
  }
}
