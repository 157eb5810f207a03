using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Data;
using Brarovo.UI;
using Xunit;

namespace Brarovo.Tests
{
    public class UITests
    {
        [Fact]
        public void SettingsHolderShowsEachItemAsAGridProperty()
        {
            var port = new SettingsItem { Name = "port", FriendlyName = "Port", Description = "Server port", CategoryName = "Server", Type = SettingsItemType.Int };
            var user = new SettingsItem { Name = "user", FriendlyName = "User", CategoryName = "Login", Type = SettingsItemType.String };
            var password = new SettingsItem { Name = "password", FriendlyName = "Password", CategoryName = "Login", Type = SettingsItemType.Password };
            var settings = new Dictionary<SettingsItem, object> { { port, 8080 }, { user, "admin" }, { password, "secret" } };
            var holder = new SettingsHolder(settings);
            var dirtyChanges = 0;
            holder.DirtyChanged += (s, e) => dirtyChanges++;

            var properties = TypeDescriptor.GetProperties(holder).Cast<PropertyDescriptor>().ToList();
            Assert.Equal(new[] { "port", "user", "password" }, properties.Select(p => p.Name));
            var portProperty = properties[0];
            Assert.Equal("Port", portProperty.DisplayName);
            Assert.Equal("Server", portProperty.Category);
            Assert.Equal("Server port", portProperty.Description);
            Assert.Equal(typeof(int), portProperty.PropertyType);
            Assert.Equal(typeof(string), properties[1].PropertyType);
            Assert.Equal(typeof(string), properties[2].PropertyType);
            Assert.False(properties[1].Attributes.Contains(PasswordPropertyTextAttribute.Yes));
            Assert.True(properties[2].Attributes.Contains(PasswordPropertyTextAttribute.Yes));
            Assert.Equal(8080, portProperty.GetValue(holder));

            Assert.False(holder.IsDirty);
            portProperty.SetValue(holder, 9090);
            Assert.Equal(9090, settings[port]);
            Assert.True(holder.IsDirty);
            Assert.Equal(1, dirtyChanges);
        }

        [Fact]
        public void CacheCleanerRefusesAnEntityManagerWithoutACacheFile()
        {
            EntityManager.INSTANCE = new EntityManager();
            Assert.Throws<BrarovoException>(() => new EntitiesCacheCleaner().Clear());
        }
    }
}
