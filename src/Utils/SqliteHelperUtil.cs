/*
 * A process-wide singleton that stores favourited anchors in a local SQLite file. Rows in one
 * table are told apart by an anchorType column: 0 for common anchors and 1 for emotion templates.
 * initDb must run first, because it opens the shared connection and creates the table that every
 * insert, delete and query uses. Inserts and deletes are mirrored per type, and each query returns
 * one type, newest first.
 */
using soldavik.Models;
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO.Pipes;
using System.Linq;
using System.Windows;

namespace soldavik.Utils
{
    public class SqliteHelperUtil
    {
        //把构造函数定义为私有，表示不允许使用new来创建单例类
        private SqliteHelperUtil() { }

        /// <summary>
        /// Created when the type is first used; the explicit static constructor keeps this
        /// initialisation from running before first access.
        /// </summary>
        static readonly SqliteHelperUtil instance = new SqliteHelperUtil();
        static SqliteHelperUtil()
        {
        }

        //通过属性返回一个单例对象
        public static SqliteHelperUtil Instance
        {
            get
            {
                return instance;
            }
        }


        /// <summary>
        /// Stays null until initDb runs. Any insert, delete or query before then fails on the null
        /// connection.
        /// </summary>
        SQLiteConnection m_dbConnection = null;

        //锚点id和锚点类型
        public enum DBAnchorType
        {
            /// <summary>
            /// Stored as the integer in anchorType; changing these values would detach rows already
            /// saved.
            /// </summary>
            Anchor_Common = 0,
            Anchor_Emotion = 1
        }

        /// <summary>
        /// 初始化DB
        /// </summary>
        public void initDb()
        {
            // Order matters: the table is created through the connection opened just before.
            connectToDatabase();
            createTable();
        }


        private void connectToDatabase()
        {
            // A relative file name, so the database is resolved against the current working
            // directory.
            m_dbConnection = new SQLiteConnection("Data Source=PYDatabase.db;Version=3;");
            m_dbConnection.Open();
        }

        private void createTable()
        {
            //创建主播收藏表
            string sql = " create table  if not exists anchor_collection (id integer primary key AUTOINCREMENT,anchorId TEXT ,name TEXT, type TEXT,anchorType INTEGER)";
            // "if not exists" makes repeated initDb calls keep existing rows. Only id is unique,
            // so identical anchors can be stored more than once.
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// 插入model 
        /// </summary>
        public void insertModel(CollectionModel model)
        {
            string sql = "insert into anchor_collection (anchorId,name,type,anchorType) values (";
            sql = sql + "@anchorId,";
            sql = sql + "@name,";
            sql = sql + "@type,";
            // The type tag is a constant enum value appended as the literal 0; user data goes
            // through parameters.
            sql = sql + (int)DBAnchorType.Anchor_Common + ")";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            // The model's id goes into the anchorId column, not the table's own autoincrement id.
            command.Parameters.AddWithValue("@anchorId", model.id);
            command.Parameters.AddWithValue("@name", model.name);
            command.Parameters.AddWithValue("@type", model.type);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// 插入情绪模版
        /// </summary>
        public void insertEmotionModel(CollectionModel model)
        {
            string sql = "insert into anchor_collection (anchorId,name,type,anchorType) values (";
            sql = sql + "@anchorId,";
            sql = sql + "@name,";
            sql = sql + "@type,";
            // Same as insertModel except for the tag 1, which keeps emotion templates out of
            // common queries.
            sql = sql + (int)DBAnchorType.Anchor_Emotion + ")";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.Parameters.AddWithValue("@anchorId", model.id);
            command.Parameters.AddWithValue("@name", model.name);
            command.Parameters.AddWithValue("@type", model.type);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除model
        /// </summary>
        public void deleteModel(CollectionModel model)
        {
            string sql = "delete from anchor_collection where ";
            // Matches by name, not anchorId, so every common row sharing that name is removed,
            // duplicates included.
            sql = sql + "name=@name and anchorType="+ (int)DBAnchorType.Anchor_Common;

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.Parameters.AddWithValue("@name", model.name);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除情绪模版
        /// </summary>
        public void deleteEmotionModel(CollectionModel model)
        {
            string sql = "delete from anchor_collection where ";
            // Matches by name with tag 1, so a common anchor with the same name is left untouched.
            sql = sql + "name=@name and anchorType=" + (int)DBAnchorType.Anchor_Emotion;

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.Parameters.AddWithValue("@name", model.name);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// 查询所有model
        /// </summary>
        /// <returns></returns>
        public Collection<CollectionModel> queryCommonModels()
        {

            // Ordering by the autoincrement id puts the most recently inserted rows first.
            string sql = "select * from anchor_collection where anchorType = " + (int)DBAnchorType.Anchor_Common +" order by id desc";
            using SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            using SQLiteDataReader dataReader = command.ExecuteReader();

            Collection<CollectionModel> collections = new Collection<CollectionModel>();

            while (dataReader.Read())
            {
                // ToString on a NULL column gives an empty string rather than null.
                string anchorId = dataReader["anchorId"].ToString();
                string name = dataReader["name"].ToString();
                string type = dataReader["type"].ToString();

                // The constructor takes type first, then anchorId, then name.
                CollectionModel model = new CollectionModel(type, anchorId, name);
                collections.Add(model);
            }

            return collections;
        }

        /// <summary>
        /// 查询所有的情绪模版
        /// </summary>
        /// <returns></returns>
        public Collection<CollectionModel> queryEmotionModels()
        {

            // Same read path as queryCommonModels, filtered to tag 1.
            string sql = "select * from anchor_collection where anchorType = " + (int)DBAnchorType.Anchor_Emotion + " order by id desc";
            using SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            using SQLiteDataReader dataReader = command.ExecuteReader();

            Collection<CollectionModel> collections = new Collection<CollectionModel>();

            while (dataReader.Read())
            {
                string anchorId = dataReader["anchorId"].ToString();
                string name = dataReader["name"].ToString();
                string type = dataReader["type"].ToString();

                CollectionModel model = new CollectionModel(type, anchorId, name);
                collections.Add(model);
            }

            return collections;
        }
    }
}
