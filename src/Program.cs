/*
 * Starts the launcher: it resolves CefSharp assemblies from a "cef" subfolder, logs unhandled
 * errors, reads --url, --perfil and --aguardar from the command line, and claims one of ten
 * per-profile named mutexes. The mutex stays held for the whole run through the using block around
 * Run, and that block also covers the dependency check, which stops the startup early. The running
 * form restarts through ClearCache with --aguardar, so that TakeProfile can wait for the old
 * process to release the same profile.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace TalleTro.Launcher
{
    internal static class Program
    {
        public static readonly string CefDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cef");

        /// <summary>
        /// The resolver must be registered before any CefSharp type is needed, so that those
        /// assemblies load from CefDir.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // As dependências (CefSharp) ficam em subpasta para a pasta do jogo continuar limpa
            AppDomain.CurrentDomain.AssemblyResolve += ResolveCef;

            // Must be set before any window is created; UI-thread exceptions are then only logged
            // and the application keeps running.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => AppConfig.Log("erro: " + e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => AppConfig.Log("erro fatal: " + e.ExceptionObject);
            AppConfig.Log("iniciando versão " + Updater.Current);

            foreach (string arg in args)
                if (arg.StartsWith("--url=", StringComparison.OrdinalIgnoreCase))
                {
                    // Drops the 6-character "--url=" prefix; only addresses under AppConfig.Site
                    // are kept, and the last matching argument wins.
                    string target = arg.Substring(6);
                    // Só URLs do ambiente do jogo (compartilhadas por link ou outro app)
                    if (target.StartsWith(AppConfig.Site, StringComparison.OrdinalIgnoreCase))
                        AppConfig.StartUrl = target;
                }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // A value that cannot be parsed sets wanted back to 0, which lets TakeProfile pick the
            // first free profile.
            int wanted = 0;
            foreach (string arg in args)
                if (arg.StartsWith("--perfil=", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(arg.Substring(9), out wanted);
            // Unlike the other flags, this one must match exactly, including case.
            bool waitOld = Array.IndexOf(args, "--aguardar") >= 0;

            // Um perfil = uma janela (o Mutex impede abrir o mesmo duas vezes)
            Mutex single = TakeProfile(wanted, waitOld);
            // A null result means all ten profile mutexes are held by other processes.
            if (single == null)
            {
                MessageBox.Show("Já existem 10 janelas do TalleTro abertas.",
                    "TalleTro", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            AppConfig.Log("perfil " + AppConfig.Profile);
            using (single)
            {
                if (AppConfig.Profile == 1) Updater.CleanupPrevious();

                // If either CEF file is missing, the installer link opens and Main returns, and
                // the using block disposes the mutex.
                bool depsOk = File.Exists(Path.Combine(CefDir, "libcef.dll"))
                           && File.Exists(Path.Combine(CefDir, "CefSharp.Core.Runtime.dll"));
                if (!depsOk)
                {
                    MessageBox.Show("Os arquivos do jogo estão desatualizados ou incompletos.\n\n" +
                        "Baixe e instale o TalleTro novamente pelo site (a página vai abrir agora).",
                        "TalleTro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    try
                    {
                        System.Diagnostics.Process.Start(
                            new System.Diagnostics.ProcessStartInfo(AppConfig.Site + "app/InstaladorPrime.exe") { UseShellExecute = true });
                    }
                    catch { }
                    return;
                }

                Run();
            }
        }

        // Pega o perfil pedido, senão o primeiro livre. Null = todos em uso.
        internal static Mutex TakeProfile(int wanted, bool waitOld)
        {
            // The requested profile is used only together with --aguardar; without it, wanted is
            // ignored and the scan below takes the first free profile.
            if (wanted >= 1 && wanted <= 10 && waitOld)
            {
                // O processo antigo ainda não fechou de todo (o Mutex só é liberado
                // quando ele termina) — espera um pouco antes de desistir.
                bool created;
                var m = new Mutex(true, "TalleTro.Launcher.Perfil" + wanted, out created);
                bool owned = created;
                if (!owned)
                {
                    // An abandoned mutex means its previous owner exited without releasing it, so
                    // ownership passes to this process anyway.
                    try { owned = m.WaitOne(20000); }
                    catch (AbandonedMutexException) { owned = true; }
                }
                if (owned)
                {
                    AppConfig.Profile = wanted;
                    return m;
                }
                m.Dispose();
            }

            // Each profile is tried once without waiting; if profiles 1 and 2 are open, profile 3
            // is taken.
            for (int p = 1; p <= 10; p++)
            {
                bool created;
                var m = new Mutex(true, "TalleTro.Launcher.Perfil" + p, out created);
                bool owned = created;
                if (!owned)
                {
                    try { owned = m.WaitOne(0); }
                    catch (AbandonedMutexException) { owned = true; }
                }
                if (owned)
                {
                    AppConfig.Profile = p;
                    return m;
                }
                m.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Keeps Run and the types it references out of Main's compilation, so they load only after
        /// the resolver is registered and the dependency check has passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Run()
        {
            var ctx = new ApplicationContext();
            ctx.MainForm = new SplashForm(ctx);
            Application.Run(ctx);
        }

        private static Assembly ResolveCef(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            // Returning null for other names leaves their resolution to the runtime's normal
            // rules.
            if (!name.StartsWith("CefSharp", StringComparison.OrdinalIgnoreCase)) return null;
            string path = Path.Combine(CefDir, name + ".dll");
            return File.Exists(path) ? Assembly.LoadFile(path) : null;
        }
    }
}
