/*
 * Holds the client's fixed status and error texts, each keyed by an upper-case identifier and
 * stored as a MessagesNode that pairs a Chinese and an English string. The shared static
 * dictionary is filled once when the Messages type is initialized, and callers read entries from
 * it by key. A node becomes a string either through ToString or through the implicit conversion,
 * and both yield the English text. The Chinese text can be read only through its public field.
 */
using System;
using System.Collections.Generic;
using System.Text;   // for Encoding

namespace SGameFirstPass
{
    /// <summary>
    /// Message多语言管理结点
    /// </summary>
    public class MessagesNode
    {
        public String ChineseText;             // for simple Chinese
        public String EnglishText;             // for English

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cnText">中文文本</param>
        /// <param name="enText">英文文本</param>
        public MessagesNode(string cnText, string enText)
        {
            // The constructor stores both references without checks, so either text may be null.
            ChineseText = cnText;
            EnglishText = enText;
        }

        /// <summary>
        /// 字符串转换
        /// </summary>
        public override string ToString()
        {
            // Only the English text is returned. Any place that formats or concatenates a node
            // therefore shows English, whatever ChineseText holds.
            return EnglishText;
        }

        /// <summary>
        /// 把MessagesNode类型隐式转换成string类型
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static implicit operator string (MessagesNode language)
        {
            // Delegates to ToString, so assigning a node to a string gives its English text. A
            // null node throws NullReferenceException here, because the method dereferences it.
            return language.ToString();
        }
    }

    /// <summary>
    /// 客户端消息
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// The collection initializer calls Add for each entry, so a repeated key would throw
        /// during type initialization. Reading an unknown key through the indexer throws
        /// KeyNotFoundException, so use TryGetValue when a key may be absent. WIFI_DOWNLOAD_TIPS is
        /// a composite format string with one numeric argument shown to one decimal place:
        /// string.Format with 5 gives "Download size 5.0M. Confirm to download". Several English
        /// texts embed \n so that they display on multiple lines.
        /// </summary>
        public static Dictionary<string, MessagesNode> data = new Dictionary<string, MessagesNode>()
        {
            #region 普通提示信息

            { "CLICK_RETRY",                new MessagesNode("点击重试","Retry") },
            { "GET_LOGIN_URL_FAILED",       new MessagesNode("获取Login服务器地址失败","Acquiring server failed")  },
            { "CHECK_UPDATE",               new MessagesNode("检查更新","Check update")  },
            { "UPDATE_SUCC",                new MessagesNode("更新成功","Successfully updated")  },
            { "GETTING_BUNDLE_URL",         new MessagesNode("获取patch服务器地址...","Acquiring Patch server address")  },
            { "GET_BUNDLE_URL_FAILED",      new MessagesNode("获取Patch服务器地址失败","Acquiring Patch server failed")  },
            { "GETTING_LOCAL_VERSION",      new MessagesNode("获取本地版本信息...","Acquiring local version info") },
            { "GETTING_SERVER_VERSION",     new MessagesNode("获取服务器版本信息...","Acquiring server version info") },
            { "GET_SERVER_VERSION_FAILED",  new MessagesNode("获取服务器版本信息失败","Acquiring server version info failed")  },
            { "VERSION",                    new MessagesNode("版本","Version")  },
            { "LOCAL_TEST_BUNDLE",          new MessagesNode("本地测试bundle","Bundle local test") },
            { "GETTING_LOCAL_BUNDLE_LIST",  new MessagesNode("获取本地资源清单","Acquiring local resource list")  },
            { "GETTING_SERVER_BUNDLE_LIST", new MessagesNode("下载服务器资源清单","Downloading server resource list")  },
            { "GET_SERVER_BUNDLE_LIST_FAILED", new MessagesNode("下载服务器资源清单失败","Downloading server resource list failed")  },
            { "COMPUTE_BUNDLES_TO_DOWNLOAD",new MessagesNode("计算需要下载的资源...","Calculating download size") },
            { "TOTAL",                      new MessagesNode("总","Total")  },
            { "UPDATING",                   new MessagesNode("正在更新","Updating") },
            { "NETWORK_ERROR_AND_CLICK_RETRY", new MessagesNode("网络出现问题，点击可以重试","Internet error. Click to retry")},
            { "UPDATE_FAILED",               new MessagesNode("更新失败","Update failed")  },
            { "NETWORK_ERROR",                   new MessagesNode("网络连接错误","Network connection error") },
            { "PACKAGE_OUT_OF_DATE",                   new MessagesNode("安装包版本太旧，请重新下载最新安装包并安装","Your version is too old. Please download and install a new version") },
            { "PACKAGE_INVALID",           new MessagesNode("安装包损坏，请重新下载最新安装包并安装","Package cracked. Please download and install again")},
            { "UNKNOWN_ERROR",              new MessagesNode("未知错误","Unknown error")  },
            { "GET_OBB_URL_FAILED",         new MessagesNode("获取obb文件下载地址失败","Acquiring OBB address failed")},
            { "GET_OBB_FILE_FAILED",        new MessagesNode("获取obb文件失败","Acquiring OBB failed")},
            { "GET_OBB_PROCESS_TIPS",       new MessagesNode("obb文件下载进度","OBB downloading process")},
            { "COMPUTING_OBB_MD5",          new MessagesNode("正在检查obb文件合法性","Checking OBB validity")},
            { "GET_OBB_SUCCESS_TIP",        new MessagesNode("获取obb文件成功，游戏即将重启","Acquiring OBB successfully. Restart now")},
            { "GET_SERVER_CONFIG",          new MessagesNode("正在获取登陆服地址","Acquiring Login server")},
            { "CHECK_NETWORK",              new MessagesNode("网络连接失败，请退出游戏，检查你的网络环境","Network connection failed. Please check your network and restart")},
            { "BUNDLE_MD5_INVALID",         new MessagesNode("下载资源MD5不匹配，请退出重试","Unmatched MD5 for downloaded resource. Please try it again")},
            { "WIFI_DOWNLOAD_TIPS",         new MessagesNode("本次下载资源{0:0.0}M，点击确认继续","Download size {0:0.0}M. Confirm to download")},
            { "CONFIRM_LABEL",              new MessagesNode("确认","Confirm")},
            { "INIT_FAIL",              new MessagesNode("初始化失败!(60001)","Initialization failed!(ERROR CODE：60001)")},
            { "GET_VERSION_ERROR",              new MessagesNode("获得版本号失败!","Acquiring version failed!")},
            { "ERROR_CDN_URL",              new MessagesNode("解析CDN域名出错!","Analyzing CDN failed!")},
            { "ERROR_PERMISSION_FAIL",              new MessagesNode("游戏正常运行需要存储权限","The game execution needs to get the\nneccessary permissions to continue,\nplease ragain permission.")},
            { "ERROR_PERMISSION_EXIT",              new MessagesNode("退出","EXIT")},
            { "ERROR_PERMISSION_SETTING",              new MessagesNode("跳转设置进行处理","Please go to [Settings] → [App&notification] \n→ [Permissions] to find our app and activate\n the [Storage] permission.")},
            { "ERROR_PERMISSION_SETTING_GO",              new MessagesNode("走","GO")},

            #endregion
        };
    }


}
