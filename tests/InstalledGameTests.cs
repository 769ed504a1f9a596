/*
 * Each test gets a fresh instance, so the constructor copies Game.exe into a new temporary folder
 * and registers it under a machine key, and Dispose removes that key again. The tests check that
 * the launcher takes its language from the registry unless settings.xml in the game folder gives
 * one, that Autopatch receives the installed game's details, and that Play starts the game in its
 * own folder.
 */
using System;
using System.IO;
using AutorunApp;
using Microsoft.Win32;
using Xunit;

namespace AutorunApp.Tests
{
    // The stand-in game copied to a folder of its own and registered as its installer would.
    public class InstalledGameTests : IDisposable
    {
        const string GameKey = @"Software\ExampleStudio\ExampleGame";
        /// <summary>
        /// A new folder per test instance; Dispose deletes only the key, so the folder stays.
        /// </summary>
        private string m_strGameDir = Launcher.NewFolder();

        public InstalledGameTests()
        {
            // Game.exe is taken from the tests' output folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Game.exe"), Path.Combine(m_strGameDir, "Game.exe"));
            RegistryKey kKey = Registry.LocalMachine.CreateSubKey(GameKey);
            kKey.SetValue("GameExe", "Game.exe");
            kKey.SetValue("GameDir", m_strGameDir);
            kKey.SetValue("Protection", "noprotec");
            kKey.SetValue("Distributor", "examplestudio");
            kKey.SetValue("Language", "french");
            kKey.Close();
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(GameKey);
        }

        [Fact]
        public void LanguageFromRegistryThenGameSettings()
        {
            Main kForm = Launcher.Start(Launcher.Root);
            Assert.True(kForm.buttonPlay.Visible);
            Assert.Equal("Jouer", kForm.buttonPlay.Text);
            kForm.Close();

            // A settings file in the game folder with Language 'en' wins over the registry's
            // french.
            File.WriteAllText(Path.Combine(m_strGameDir, "settings.xml"), "<Settings Language='en'/>");
            kForm = Launcher.Start(Launcher.Root);
            Assert.Equal("Play", kForm.buttonPlay.Text);
            kForm.Close();
        }

        [Fact]
        public void AutopatchGetsTheInstalledGame()
        {
            Main kForm = Launcher.Start(Launcher.Root);
            // Reads Main's private field directly by name.
            Autopatch kAutopatch = Launcher.Field<Autopatch>(kForm, "m_Autopatch");
            kForm.Close();

            Assert.True(kAutopatch.IsInstalled);
            // The key holds no URL, so this value comes from the launcher's own configuration.
            Assert.Equal("http://127.0.0.1:8123/autopatch", kAutopatch.URL);
            Assert.Equal("ExampleGame", kAutopatch.Game);
            Assert.Equal("1.0.0.1", kAutopatch.Version);
            Assert.Equal("Stand-in game", kAutopatch.Comments);
            Assert.Equal("noprotec", kAutopatch.Protection);
            Assert.Equal("examplestudio", kAutopatch.Master);
        }

        [Fact]
        public void PlayStartsTheGameInItsFolderAndCloses()
        {
            Main kForm = Launcher.Start(Launcher.Root);
            Launcher.Click(kForm.buttonPlay);

            Assert.True(kForm.IsDisposed);
            string strLog = Path.Combine(m_strGameDir, "started.log");
            // Game.exe writes started.log to its current directory, so finding it here shows it
            // was started in the game folder.
            Assert.True(Launcher.WaitFor(() => File.Exists(strLog)));
            Assert.StartsWith("1.0.0.1", File.ReadAllText(strLog));
        }
    }
}
