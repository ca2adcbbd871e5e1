using System;
using Prism.Regions;
using TouchRecorder.Models.DbAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TouchRecorder.Tests
{
    /// <summary>
    /// Each test starts on a new database made as the start makes it, with no card on the reader.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        protected const string CardIdm = "0123456789ABCDEF";

        static DatabaseTest()
        {
            // Under Mono with no sound card, each system sound would leave a thread spinning.
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "asound.conf"));
        }

        protected DatabaseTest()
        {
            PutCardOnReader(null);
            using (var db = new EfDbContext())
            {
                db.Database.EnsureDeleted();
                db.Database.EnsureCreated();
            }
        }

        public void Dispose()
        {
            PutCardOnReader(null);
        }

        /// <summary>The stand-in reader answers with this IDm; null takes the card away.</summary>
        protected static void PutCardOnReader(string idm)
        {
            Environment.SetEnvironmentVariable("FELICA_IDM", idm);
        }

        protected static NavigationContext NavigationTo(string screenId)
        {
            return new NavigationContext(new NavigationParameters("ScreenId=" + screenId));
        }
    }
}
