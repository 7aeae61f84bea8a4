// Tests share the engine stand-in's static state, so they run one at a time, each on a fresh engine.
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected readonly string m_szTempDir;

    protected EngineTest()
    {
        // Background reads (WWW) need pool threads while the test thread steps frames.
        System.Threading.ThreadPool.SetMinThreads(8, 8);
        Host.Reset();
        Host.WriteToConsole = false;
        ResetGameStatics();
        m_szTempDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(m_szTempDir);
    }

    /// The game's statics as a fresh process has them: the core stand-in stops calling back into
    /// objects of an earlier test, every static field of the game's code goes back to its default and
    /// its initializer runs again (loads, caches, NPC maps, show limits, updater state, frame counters).
    private static void ResetGameStatics()
    {
        CoreInterface.CoreDll.CoreExit();
        foreach (Type t in typeof(Main).Assembly.GetTypes())
        {
            if (t.IsGenericTypeDefinition || t.IsEnum || t.IsInterface)
            {
                continue;
            }
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsLiteral && !f.IsInitOnly)
                {
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                }
            }
            if (t.TypeInitializer != null)
            {
                // Reflection's Invoke skips an initializer that has run once, so it is called directly.
                DynamicMethod cctor = new DynamicMethod("cctor", null, Type.EmptyTypes, typeof(EngineTest).Module, true);
                ILGenerator il = cctor.GetILGenerator();
                il.Emit(OpCodes.Ldc_I8, (long)t.TypeInitializer.MethodHandle.GetFunctionPointer());
                il.Emit(OpCodes.Conv_I);
                il.EmitCalli(OpCodes.Calli, CallingConventions.Standard, typeof(void), Type.EmptyTypes, null);
                il.Emit(OpCodes.Ret);
                ((Action)cctor.CreateDelegate(typeof(Action)))();
            }
        }
    }

    /// Steps frames until the condition holds; fails after nMaxFrames (each frame may sleep a little
    /// so that background work such as file or HTTP reads can finish).
    protected static void StepUntil(Func<bool> condition, int nMaxFrames = 300)
    {
        for (int i = 0; i < nMaxFrames; i++)
        {
            if (condition())
            {
                return;
            }
            Host.Step();
            System.Threading.Thread.Sleep(2);
        }
        Assert.True(condition(), "condition not met after " + nMaxFrames + " frames");
    }

    public virtual void Dispose()
    {
        Host.Reset();
        try { Directory.Delete(m_szTempDir, true); } catch (IOException) { }
    }
}
