/*
 * Entity Framework Core context that stores Felica, Setting, TouchRecord and User rows in a local
 * SQLite file. On each SaveChanges it stamps one shared current time on tracked entities that have
 * CreateDateTime or UpdateDateTime properties. This happens before the base save, unless
 * BackupRestoreMode is set. GenerateId supplies time-prefixed string keys for new rows.
 */
using System;
using System.Linq;
using Prism.Mvvm;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using TouchRecorder.Models.Entities;

namespace TouchRecorder.Models.DbAccess
{
    /// <summary>
    /// アプリ全体のEntity Framework CoreのDbContextを継承した管理クラス
    /// </summary>
    /// <remarks>
    /// Entity Framework Core
    /// https://docs.microsoft.com/ja-jp/ef/core/
    /// </remarks>
    public class EfDbContext : DbContext
    {
        /// <summary>Felicaテーブル</summary>
        public DbSet<Felica> Felicas { get; set; }
        /// <summary>Settingテーブル</summary>
        public DbSet<Setting> Settings { get; set; }
        /// <summary>TouchRecordテーブル</summary>
        public DbSet<TouchRecord> TouchRecords { get; set; }
        /// <summary>Userテーブル</summary>
        public DbSet<User> Users { get; set; }
        /// <summary>バックアップして復元するのに使用するプロパティ</summary>
        public bool BackupRestoreMode { get; set; } = false;

        /// <summary>データベースのファイルへのpathを低レベルでconfigureする処理</summary>
        /// <remarks>
        /// Configuring a DbContext
        /// https://docs.microsoft.com/en-us/ef/core/miscellaneous/configuring-dbcontext
        /// </remarks>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The path is relative, so the database file is resolved against the process's current
            // working directory.
            optionsBuilder.UseSqlite("Data Source=TouchRecorder.db");
        }

        /// <summary>タブレコードのsortで使用したり頻繁に検索するプロパティにindexを作成して高速化を図る処理</summary>
        /// <remarks>
        /// Indexes
        /// https://docs.microsoft.com/en-us/ef/core/modeling/indexes
        /// </remarks>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // インデックスを作成して高速化を図る
            modelBuilder.Entity<Felica>().HasIndex(f => f.UserId);
            // Indexes the date and the Felica foreign key, the columns that touch records are
            // sorted and filtered by.
            modelBuilder.Entity<TouchRecord>().HasIndex(t => t.TouchDate);
            // Lets lookups of touch records for a given card avoid a full table scan.
            modelBuilder.Entity<TouchRecord>().HasIndex(t => t.FelicaId);
            // SQLiteはTimeSpanで並べ替えできないため、文字列として保存して時刻順に並べる
            modelBuilder.Entity<TouchRecord>().Property(t => t.TouchTime).HasConversion<string>();
        }

        /// <summary>データベースへの変更の保存が呼ばれる度に自動的に呼び出されて、CreateDateTimeとUpdateDateTimeのプロパティの値を変更する処理</summary>
        public override int SaveChanges()
        {
            // EntityState.Detachedは保存しない
            // EntityState.Unchangedはデータベース上にエンティティがあるが、最後の保存かクエリ後は更新されていないことを示している
            // EntityState.Addedはデータベース上にエンティティがなく、保存による挿入が必要
            // EntityState.Deletedはデータベース上にエンティティが存在するが、保存による削除がマークされている
            // EntityState.Modifiedはデータベース上にエンティティが存在するが、保存による更新が必要
            // バックアップ時やリストア時などの処理を行うときは、エンティティが変更されないように設定する。
            if (!BackupRestoreMode)
            {
                // One timestamp is taken and passed to both setters, so a newly added entity gets
                // identical CreateDateTime and UpdateDateTime values. When BackupRestoreMode is
                // true, restored rows keep the timestamps they were loaded with.
                var dateTimeNow = System.DateTime.Now;
                SetCreateDateTime(dateTimeNow);
                SetUpdateDateTime(dateTimeNow);
            }

            // The stamping must run before this call, because values assigned after the base save
            // would not be written in this save.
            return base.SaveChanges();
        }

        /// <summary>UpdateDateTimeプロパティを更新できるEntityで、EntityStateがAddedかModifiedのEntityのUpdateDateTimeに引数の値を変更する処理</summary>
        private void SetUpdateDateTime(DateTime _updateDateTime)
        {
            // The filter matches by the EF model property name, so it catches any entity type with
            // that property and needs no shared base class. Assigning through dynamic binds at run
            // time and throws if the CLR property is not settable.
            var addedOrModifiedEntities =
                from e in ChangeTracker.Entries()
                where (
                    // EntityStateがAddedかModifiedで、
                    e.State == EntityState.Added ||
                    e.State == EntityState.Modified
                )
                && (
                    // UpdateDateTimeプロパティがあるEntityで、
                    e.Properties.Any(p => p.Metadata.Name == "UpdateDateTime")
                )
                select e.Entity;
            
            // UpdateDateTimeプロパティに日時を代入する
            foreach (dynamic entity in addedOrModifiedEntities) entity.UpdateDateTime = _updateDateTime;
        }

        /// <summary>CreateDateTimeプロパティを更新できるEntityで、EntityStateがAddedのEntityのCreateDateTimeに引数の値を変更する処理</summary>
        private void SetCreateDateTime(DateTime _createDateTime)
        {
            // Only Added entries are stamped, so CreateDateTime stays fixed once the row exists,
            // while UpdateDateTime changes on every modification.
            var addedOrModifiedEntities =
                from e in ChangeTracker.Entries()
                where (
                    // EntityStateがAddedで、
                    e.State == EntityState.Added
                )
                && (
                    // CreateDateTimeプロパティがあるEntityで、
                    e.Properties.Any(p => p.Metadata.Name == "CreateDateTime")
                )
                select e.Entity;

            // CreateDateTimeプロパティに日時を代入する
            foreach (dynamic entity in addedOrModifiedEntities) entity.CreateDateTime = _createDateTime;
        }


        /// <summary>日時と、Guidの16進数32桁からIdを生成する処理</summary>
        /// <remarks>
        /// FelicaとTouchRecordのIDプロパティに使用する
        /// </remarks>
        public static string GenerateId()
        {
            // The format gives 16 digits, down to hundredths of a second in local time, followed
            // by 32 hex digits from the Guid, 48 characters in all. As a result, ordinal ordering
            // of Ids roughly follows creation time.
            return DateTime.Now.ToString("yyyyMMddHHmmssff") + Guid.NewGuid().ToString("N");
        }
    }
}
