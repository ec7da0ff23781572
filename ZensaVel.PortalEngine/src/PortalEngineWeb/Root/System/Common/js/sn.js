// Client side of the ZensaVel Portal Engine UI controls (SNDialog, SNTree, SNGrid, Toolbar, Upload)
// and of the Portal Explorer page. Plain ES5; ASP.NET AJAX (Sys, $find, __doPostBack) is used, and Ext for the error box.
// The server controls drive it through the startup scripts they register.
var SN = SN || {};

(function () {
    function byId(id) { return document.getElementById(id); }

    function make(tag, cls, parent, text) {
        var el = document.createElement(tag);
        if (cls) el.className = cls;
        if (text != null) el.appendChild(document.createTextNode(text));
        if (parent) parent.appendChild(el);
        return el;
    }

    function esc(s) {
        return String(s == null ? '' : s).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
    }

    // The tree and the grid ask the page they are on for their data.
    function pageUrl() { return location.pathname; }

    SN.get = function (url, callback) {
        var xhr = new XMLHttpRequest();
        xhr.open('GET', url, true);
        xhr.onload = function () { if (xhr.status === 200) callback(xhr); };
        xhr.send();
    };

    SN.postBack = function (target, argument) { __doPostBack(target, argument); };

    // Client objects of the trees and grids by client id.
    SN._cmps = {};
    SN.getCmp = function (id) { return SN._cmps[id]; };

    function cmp(id, Type) { return SN._cmps[id] || (SN._cmps[id] = new Type(id)); }

    // ---- Dialog ----
    SN.Dialog = {
        show: function (id, title, type, modal, width, height) {
            var d = byId(id);
            if (!d) return;
            d.className = 'snDialog' + (type ? ' snDialog_' + type : '');
            d.querySelector('.snDialogTitle').textContent = title;
            if (width) d.style.width = width + 'px';
            if (height) d.style.height = height + 'px';
            if (modal) (byId('snMask') || make('div', '', document.body)).id = 'snMask';
            d.style.display = 'flex';
            d.style.left = Math.max(0, (window.innerWidth - d.offsetWidth) / 2 + window.pageXOffset) + 'px';
            d.style.top = Math.max(0, (window.innerHeight - d.offsetHeight) / 2 + window.pageYOffset) + 'px';
        },
        hide: function (id) {
            var d = byId(id), mask = byId('snMask');
            if (d) d.style.display = 'none';
            if (mask) mask.parentNode.removeChild(mask);
        }
    };

    SN.Controls = {};

    // ---- Tree: nodes {id, text, iconCls, cls, children (null until loaded), expanded} ----
    function Tree(id) { this.id = id; this.root = null; this.selectedId = null; }

    Tree.prototype.load = function (node, callback) {
        var t = this;
        SN.get(pageUrl() + '?ctl=tree&node=' + (node ? node.id : 'root'), function (xhr) {
            var nodes = JSON.parse(xhr.responseText).map(function (d) {
                return { id: String(d.id), text: d.text, iconCls: d.iconCls, cls: d.cls, children: null, expanded: false };
            });
            if (node) node.children = nodes; else t.root = nodes;
            t.render();
            if (callback) callback();
        });
    };

    Tree.prototype.expand = function (node, callback) {
        node.expanded = true;
        if (node.children) {
            this.render();
            if (callback) callback();
        } else this.load(node, callback);
    };

    Tree.prototype.find = function (id, nodes) {
        nodes = nodes || this.root || [];
        for (var i = 0; i < nodes.length; i++) {
            var found = nodes[i].id === id ? nodes[i] : (nodes[i].children && this.find(id, nodes[i].children));
            if (found) return found;
        }
        return null;
    };

    // Expands the nodes of an id path ("/1/5/42") one after the other and selects the last one.
    Tree.prototype.selectPath = function (path) {
        var t = this, ids = path.split('/').slice(1);
        if (!t.root) { t.pendingPath = path; return; }
        (function step(nodes, i) {
            var node = t.find(ids[i], nodes);
            if (!node) return;
            if (i === ids.length - 1) {
                t.selectedId = node.id;
                t.render();
            } else t.expand(node, function () { step(node.children, i + 1); });
        })(t.root, 0);
    };

    Tree.prototype.render = function () {
        var el = byId(this.id);
        if (!el) return;
        el.innerHTML = '';
        if (this.root) el.appendChild(this.renderList(this.root));
    };

    Tree.prototype.renderList = function (nodes) {
        var t = this, ul = make('ul', 'snTreeList');
        nodes.forEach(function (node) {
            var li = make('li', 'snTreeNode' + (node.cls ? ' ' + node.cls : ''), ul);
            var leaf = node.children && !node.children.length;
            make('span', 'snTreeToggle', li, leaf ? '' : (node.expanded ? '-' : '+')).onclick = function () {
                if (node.expanded) {
                    node.expanded = false;
                    t.render();
                } else t.expand(node);
            };
            make('span', 'snTreeIcon ' + (node.iconCls || ''), li);
            var a = make('a', 'snTreeText' + (node.id === t.selectedId ? ' snTreeSelected' : ''), li, node.text);
            a.href = '#';
            a.onclick = function () {
                t.selectedId = node.id;
                t.render();
                SN.postBack(t.uniqueId, 'select:' + node.id);
                return false;
            };
            if (node.expanded && node.children && node.children.length) li.appendChild(t.renderList(node.children));
        });
        return ul;
    };

    SN.Controls.Tree = {
        // Registered by the server control on every response; loads the root the first time.
        init: function (id, uniqueId) {
            var t = cmp(id, Tree);
            t.uniqueId = uniqueId;
            if (t.root || t.loading) return t.render();
            t.loading = true;
            t.load(null, function () {
                if (t.pendingPath) t.selectPath(t.pendingPath);
                else if (t.root.length) t.expand(t.root[0]);
            });
        },
        refreshChildNodes: function (id, nodeId) {
            var t = SN._cmps[id], node = t && t.find(String(nodeId));
            if (!node) return;
            node.children = null;
            t.expand(node);
        },
        selectPath: function (id, path) { cmp(id, Tree).selectPath(path); },
        loseFocus: function (id) {
            var t = cmp(id, Tree);
            t.selectedId = null;
            t.render();
        }
    };

    // ---- Grid: rows are the Item elements of the Items XML, as {ID, Name, ...} ----
    var ICONS = ['Folder', 'File', 'User', 'Page', 'OrgUnit', 'Group', 'Site', 'GenericContent', 'ContentType', 'Domain'];

    function Grid(id) {
        var g = this;
        this.id = id;
        this.columns = [];
        this.rows = [];
        this.selectedId = null;
        this.seq = 0;
        this.selModel = { clearSelections: function () { g.select(null); } };
    }

    Grid.prototype.render = function () {
        var g = this, el = byId(g.id);
        if (!el) return;
        var cols = g.columns.filter(function (c) { return !c.hidden; });
        el.innerHTML = '';
        var table = make('table', 'snGridTable', el), head = make('tr', '', make('thead', '', table)), body = make('tbody', '', table);
        cols.forEach(function (c) { make('th', '', head, c.header).style.width = c.width + 'px'; });
        g.rows.forEach(function (row) {
            var tr = make('tr', '', body);
            tr.setAttribute('data-id', row.ID);
            cols.forEach(function (c) {
                var td = make('td', '', tr), value = row[c.dataIndex] || '';
                if (c.renderer) td.innerHTML = c.renderer(value, row);
                else td.textContent = value;
            });
            // A click posts back after a pause, so that a double click posts back only once.
            tr.onclick = function () {
                g.select(row.ID);
                clearTimeout(g.timer);
                g.timer = setTimeout(function () { SN.postBack(g.uniqueId, 'select:' + row.ID); }, 300);
            };
            tr.ondblclick = function () {
                clearTimeout(g.timer);
                SN.postBack(g.uniqueId, 'dblclick:' + row.ID);
            };
        });
        g.select(g.selectedId);
    };

    Grid.prototype.select = function (id) {
        var el = byId(this.id), rows = el ? el.getElementsByTagName('tr') : [];
        this.selectedId = id;
        for (var i = 0; i < rows.length; i++)
            rows[i].className = id != null && rows[i].getAttribute('data-id') === String(id) ? 'snGridSelected' : '';
    };

    SN.Controls.Grid = {
        init: function (id, uniqueId, columns, sortColumn, sortDirection) {
            var g = cmp(id, Grid);
            g.uniqueId = uniqueId;
            g.columns = columns;
            g.sortColumn = sortColumn;
            g.sortDirection = sortDirection;
            g.render();
        },
        // query: "node=<id>" or "searchQuery=<url encoded query xml>".
        load: function (id, query) {
            var g = cmp(id, Grid), seq = ++g.seq;
            SN.get(pageUrl() + '?ctl=grid&' + query, function (xhr) {
                if (seq !== g.seq) return;
                var items = xhr.responseXML.getElementsByTagName('Item');
                g.rows = [];
                for (var i = 0; i < items.length; i++) {
                    var row = {}, fields = items[i].childNodes;
                    for (var j = 0; j < fields.length; j++)
                        if (fields[j].nodeType === 1) row[fields[j].nodeName] = fields[j].textContent;
                    g.rows.push(row);
                }
                if (g.sortColumn) {
                    g.rows.sort(function (a, b) { return String(a[g.sortColumn]).localeCompare(String(b[g.sortColumn])); });
                    if (g.sortDirection === 'DESC') g.rows.reverse();
                }
                g.render();
            });
        },
        selectRow: function (id, nodeId) { cmp(id, Grid).select(nodeId ? String(nodeId) : null); },
        show: function (id, visible) {
            var el = byId(id);
            if (el) el.style.display = visible ? '' : 'none';
        },
        clear: function (id) {
            var g = cmp(id, Grid);
            g.seq++;
            g.rows = [];
            g.render();
        },
        // Column renderers named in the column model: (value, row) -> html.
        renderFileSize: function (value) {
            if (value === '') return '';
            var size = Number(value), units = ['B', 'KB', 'MB', 'GB'], i = 0;
            while (size >= 1024 && i < units.length - 1) { size /= 1024; i++; }
            return (i ? size.toFixed(1) : size) + ' ' + units[i];
        },
        renderIconAndName: function (value, row) {
            // The value is "<sort key> <name>".
            return '<span class="snIconSmall snIconSmall_' + (ICONS[row.NodeType] || 'File') + '"></span>' + esc(value.substring(value.indexOf(' ') + 1));
        },
        renderDownloadLink: function (value, row) {
            return value && row.NodeType === '1' ? '<a class="snDownload" href="' + esc(value) + '" target="_blank" title="Download">&#8595;</a>' : '';
        },
        renderLockedBy: function (value) {
            return value ? '<span class="snIconSmall snIconSmall_Locked"></span>' + esc(value) : '';
        }
    };

    // ---- Toolbar: items {id, iconCls, text, handler, menu, enableToggle, toggleGroup, toggleHandler, pressed} ----
    function Toolbar(id) { this.id = id; this.items = []; this.pressed = {}; }

    // The open menu's item id: a toolbar configured anew (the answer to the menu button's own
    // postback, e.g. tbActions) shows that menu again with its new items.
    var openMenuId = null;

    function closeMenus() {
        openMenuId = null;
        var menus = document.querySelectorAll('.snTbMenu');
        for (var i = 0; i < menus.length; i++) menus[i].parentNode.removeChild(menus[i]);
    }

    function link(parent, item, cls) {
        var a = make('a', cls, parent);
        a.href = '#';
        make('span', 'snTbIcon ' + (item.iconCls || ''), a);
        a.appendChild(document.createTextNode(item.text || ''));
        return a;
    }

    Toolbar.prototype.render = function () {
        var tb = this, el = byId(tb.id);
        if (!el) return;
        el.innerHTML = '';
        tb.items.forEach(function (item) {
            if (item.isSeparator) return make('span', 'snTbSeparator', el);
            var wrap = make('span', 'snTbItem', el);
            link(wrap, item, 'snTbButton' + (tb.pressed[item.id] ? ' snTbPressed' : '')).onclick = function (e) {
                e.stopPropagation();
                tb.click(item, wrap);
                return false;
            };
            if (item.id === openMenuId) showMenu(item, wrap);
        });
    };

    function showMenu(item, wrap) {
        openMenuId = item.id;
        var menu = make('div', 'snTbMenu', wrap);
        (item.menu.items || item.menu).forEach(function (menuItem) {
            link(menu, menuItem, '').onclick = function (e) {
                e.stopPropagation();
                closeMenus();
                if (menuItem.handler) menuItem.handler(menuItem, e);
                return false;
            };
        });
    }

    Toolbar.prototype.click = function (item, wrap) {
        var tb = this, open = wrap.querySelector('.snTbMenu');
        closeMenus();
        if (item.menu) {
            if (open) return;
            showMenu(item, wrap);
            if (item.handler) item.handler(item);
        } else if (item.enableToggle) {
            // A pressed button of a toggle group stays pressed until another one is pressed.
            if (item.toggleGroup && tb.pressed[item.id]) return;
            tb.items.forEach(function (other) {
                if (item.toggleGroup && other.toggleGroup === item.toggleGroup) tb.pressed[other.id] = false;
            });
            tb.pressed[item.id] = !tb.pressed[item.id];
            tb.render();
            if (item.toggleHandler) item.toggleHandler(item, tb.pressed[item.id]);
        } else if (item.handler) item.handler(item);
    };

    SN.Controls.Toolbar = {
        // Makes the toolbar the component $find(componentId), whose _onClick posts the item back.
        init: function (id, uniqueId, componentId) {
            var tb = cmp(id, Toolbar);
            if (!$find(componentId)) {
                var component = new Sys.Component();
                component.set_id(componentId);
                component._onClick = function (item) { SN.postBack(uniqueId, 'x:' + item.id.split('$')[0] + ':toolbar'); };
                Sys.Application.addComponent(component);
                document.addEventListener('click', closeMenus);
            }
            tb.render();
        },
        configure: function (id, items) {
            var tb = cmp(id, Toolbar);
            tb.items = items;
            items.forEach(function (item) { if (item.pressed) tb.pressed[item.id] = true; });
            tb.render();
        }
    };

    // ---- Upload: posts the chosen files one by one, with the box's params, to its url ----
    SN.Upload = {
        callbacks: {},
        start: function (containerId) {
            var box = byId(containerId), input = box.querySelector('input[type=file]'), status = box.querySelector('.snUploadStatus');
            var files = Array.prototype.slice.call(input.files), params = JSON.parse(box.getAttribute('data-params'));
            var limit = Number(box.getAttribute('data-sizelimit') || 0) * 1024, failed = false;
            (function next() {
                var file = files.shift();
                if (!file) {
                    input.value = '';
                    var callback = SN.Upload.callbacks[containerId];
                    if (!failed && callback) callback();
                    return;
                }
                if (limit && file.size > limit) {
                    failed = true;
                    status.appendChild(make('div', '', null, file.name + ': the file is too large.'));
                    return next();
                }
                var data = new FormData(), xhr = new XMLHttpRequest();
                for (var key in params) data.append(key, params[key]);
                data.append('Filedata', file, file.name);
                xhr.open('POST', box.getAttribute('data-url'), true);
                xhr.onloadend = function () {
                    failed = failed || xhr.status !== 200;
                    status.appendChild(make('div', '', null, file.name + (xhr.status === 200 ? ': uploaded.' : ': upload failed.')));
                    next();
                };
                xhr.send(data);
            })();
        }
    };

    // ---- Portal Explorer page ----
    SN.PortalExplorer = {
        closeDialog: function (id) { SN.Dialog.hide(id); },
        forcePostBack: function (id, argument) { SN.postBack(id, argument); },
        // After all files of the upload box are sent: close the dialog and reload the grid.
        addFileUploadCallback: function (containerId, dialogId) {
            SN.Upload.callbacks[containerId] = function () {
                SN.PortalExplorer.closeDialog(dialogId);
                SN.PortalExplorer.forcePostBack(dialogId, 'ReloadGrid');
            };
        },
        // The panes are shown by body classes: .snFoldersPane / .snSearchPane (see system.css).
        Layout: {
            showFoldersPane: function () { document.body.classList.remove('snSearchMode'); },
            showSearchPane: function (gridId) {
                document.body.classList.add('snSearchMode');
                SN.Controls.Grid.clear(gridId);
            }
        },
        // 'preview' shows the .snPreviewPane with the pictures of the node instead of the grid;
        // anything else (the grid's id) shows the grid again. A click on an item posts back
        // from the control named by the pane's data-postback.
        PreviewObject: {
            baseUrl: '',
            set_baseUrl: function (url) { this.baseUrl = url; },
            switchListPaneViews: function (view, nodeId) {
                var preview = view === 'preview', pane = document.querySelector('.snPreviewPane');
                document.body.classList[preview ? 'add' : 'remove']('snPreviewMode');
                if (!preview || !pane) return;
                SN.get(this.baseUrl + 'GetPreviewContents.aspx?node=' + nodeId, function (xhr) {
                    var pics = xhr.responseXML.getElementsByTagName('pic');
                    pane.innerHTML = '';
                    Array.prototype.forEach.call(pics, function (pic) {
                        var item = make('div', 'snPreviewItem', pane);
                        make('img', '', item).src = pic.getAttribute('url');
                        make('div', '', item, pic.getAttribute('name'));
                        item.onclick = function () { SN.postBack(pane.getAttribute('data-postback'), 'select:' + pic.getAttribute('objid')); };
                    });
                });
            }
        }
    };

    // A refused async postback: the error message the page sets is shown, not thrown.
    Ext.onReady(function () {
        if (window.Sys && Sys.WebForms) Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function (sender, e) {
            if (e.get_error()) { Ext.Msg.alert('Error', e.get_error().message); e.set_errorHandled(true); }
        });
    });
})();
