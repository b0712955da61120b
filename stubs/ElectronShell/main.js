// Plain stand-in for the Electron main process that hosts the back end (ElectronNET.API 13.5.1).
// It listens for the back end's bridge on a Socket.IO 2.x server, starts the back end with
// /electronPort=N /electronWebPort=M as the real shell does, and answers the bridge's calls for
// windows, dialogs, the shell and app exit. A window "loads" its URL with plain HTTP GETs that
// follow redirects; nothing is rendered.
//
// Usage: node main.js --backend <BackEnd.dll> [--socket-port 8000] [--web-port 8001]
//          [--save-path <path>] [--open-path <path>] [--message-box-response 0] [--install <folder>]
// With --install, the shell lays itself out as an installed app does: the back end's files in
// <folder>/app/resources/bin (hard links), started from its own executable there, and the
// updater (updater.sh beside this file, which records how it was started) as <folder>/updater.exe.
// Standard output: one JSON object a line for each thing the shell did or was asked to show.
// Standard input: one JSON command a line, as the renderer or the user would act:
//   {"ipc": "<channel>", "args": <value>}       the renderer sends an IPC message
//   {"navigate": <window id>, "url": "<url>"}   the user follows a link in a window
//   {"submit": <window id>, "fields": {...}}     the user submits the form on the window's page
//   {"close": <window id>}                       the user closes a window
'use strict';

const http = require('http');
const https = require('https');
const fs = require('fs');
const path = require('path');
const readline = require('readline');
const { spawn } = require('child_process');
const { URL, URLSearchParams } = require('url');

process.title = 'Main';

const options = { socketPort: 8000, webPort: 8001, messageBoxResponse: 0 };
for (let i = 2; i < process.argv.length; i++) {
  const name = process.argv[i].replace(/^--/, '').replace(/-([a-z])/g, (m, c) => c.toUpperCase());
  options[name] = process.argv[++i];
}

const trusted = '/usr/local/share/backend-standins/cert.pem';
const ca = fs.existsSync(trusted) ? [fs.readFileSync(trusted)] : undefined;

function report(event, fields) {
  process.stdout.write(JSON.stringify(Object.assign({ event }, fields)) + '\n');
}

const windows = new Map();
let nextWindowId = 1;
let bridge = null;
let backend = null;

function emit(event, ...args) {
  if (bridge) bridge.emit(event, ...args);
}

function request(url, method, body) {
  return new Promise((resolve) => {
    let target;
    try {
      target = new URL(url);
    } catch (e) {
      resolve({ status: 0, location: null, body: '' });
      return;
    }
    const client = target.protocol === 'https:' ? https : http;
    const headers = body ? { 'Content-Type': 'application/x-www-form-urlencoded', 'Content-Length': Buffer.byteLength(body) } : {};
    const req = client.request(target, { method, headers, ca }, (res) => {
      let text = '';
      res.on('data', (d) => { text += d; });
      res.on('end', () => resolve({ status: res.statusCode, location: res.headers.location, body: text }));
    });
    req.on('error', () => resolve({ status: 0, location: null, body: '' }));
    req.setTimeout(10000, () => req.destroy());
    if (body) req.write(body);
    req.end();
  });
}

// Loads a page as a browser would: follows redirects, then reports the load as finished.
async function load(win, url, method = 'GET', body = null) {
  let current = url;
  let response = await request(current, method, body);
  for (let hops = 0; response.location && hops < 10; hops++) {
    current = new URL(response.location, current).toString();
    response = await request(current, 'GET', null);
  }
  win.url = current;
  win.page = response.body;
  win.loaded = true;
  report('window-loaded', { id: win.id, url: current, status: response.status });
  if (win.listeners.readyToShow && !win.readyShown) {
    win.readyShown = true;
    emit('browserWindow-ready-to-show' + win.id);
  }
  if (win.listeners.didFinishLoad) {
    win.finishDelivered = true;
    emit('webContents-didFinishLoad' + win.id);
  }
}

function closeWindow(win, how) {
  if (!win || win.closed) return;
  win.closed = true;
  windows.delete(win.id);
  report('window-closed', { id: win.id, how });
  if (win.listeners.closed) emit('browserWindow-closed' + win.id);
  emit('BrowserWindowClosed', Array.from(windows.keys()));
}

function windowCall(name, change) {
  return (id) => {
    const win = windows.get(id);
    if (!win) return;
    change(win);
    report('window-' + name, { id, shown: win.shown, maximized: win.maximized, minimized: win.minimized });
  };
}

function exitApp(code) {
  report('app-exit', { code });
  if (backend) backend.kill();
  setTimeout(() => process.exit(0), 200);
}

const server = http.createServer();
const io = require('socket.io')(server, { pingTimeout: 60000 });

io.on('connection', (socket) => {
  bridge = socket;
  report('bridge-connected', {});

  socket.on('createBrowserWindow', (windowOptions, loadUrl) => {
    const win = { id: nextWindowId++, options: windowOptions || {}, url: loadUrl, listeners: {}, shown: !!(windowOptions && windowOptions.show), maximized: false, minimized: false };
    windows.set(win.id, win);
    report('window-created', { id: win.id, url: loadUrl, options: win.options });
    socket.emit('BrowserWindowCreated', win.id);
    setTimeout(() => load(win, loadUrl), 100);
  });

  socket.on('register-browserWindow-ready-to-show', (id) => {
    const win = windows.get(id);
    if (!win) return;
    win.listeners.readyToShow = true;
    if (win.loaded && !win.readyShown) {
      win.readyShown = true;
      socket.emit('browserWindow-ready-to-show' + id);
    }
  });
  // A page that finished loading before the listener came still reports its first load, as a
  // real page's load outlasts the bridge's round trip.
  socket.on('register-webContents-didFinishLoad', (id) => {
    const win = windows.get(id);
    if (!win) return;
    win.listeners.didFinishLoad = true;
    if (win.loaded && !win.finishDelivered) {
      win.finishDelivered = true;
      socket.emit('webContents-didFinishLoad' + id);
    }
  });
  socket.on('register-browserWindow-closed', (id) => { const win = windows.get(id); if (win) win.listeners.closed = true; });

  socket.on('browserWindowRemoveMenu', windowCall('menu-removed', (w) => { w.menu = false; }));
  socket.on('browserWindowShow', windowCall('shown', (w) => { w.shown = true; w.minimized = false; }));
  socket.on('browserWindowHide', windowCall('hidden', (w) => { w.shown = false; }));
  socket.on('browserWindowMaximize', windowCall('maximized', (w) => { w.maximized = true; w.minimized = false; }));
  socket.on('browserWindowRestore', windowCall('restored', (w) => { w.maximized = false; w.minimized = false; }));
  socket.on('browserWindowMinimize', windowCall('minimized', (w) => { w.minimized = true; }));
  socket.on('browserWindowIsMaximized', (id) => {
    const win = windows.get(id);
    socket.emit('browserWindow-isMaximized-completed', !!(win && win.maximized));
  });
  socket.on('browserWindowClose', (id) => closeWindow(windows.get(id), 'close'));
  socket.on('browserWindowDestroy', (id) => closeWindow(windows.get(id), 'destroy'));

  socket.on('webContents-getUrl', (id) => {
    const win = windows.get(id);
    socket.emit('webContents-getUrl' + id, win ? win.url : '');
  });
  socket.on('webContents-loadURL', async (id, url) => {
    const win = windows.get(id);
    if (!win) return;
    await load(win, url);
    socket.emit('webContents-loadURL-complete' + id);
  });
  socket.on('webContents-session-clearStorageData', (id, guid) => {
    report('storage-cleared', { id });
    socket.emit('webContents-session-clearStorageData-completed' + guid);
  });

  socket.on('registerIpcMainChannel', (channel) => report('ipc-registered', { channel }));
  socket.on('sendToIpcRenderer', (browserWindow, channel, ...data) => {
    report('ipc-reply', { window: browserWindow && browserWindow.id, channel, data: data.length === 1 ? data[0] : data });
  });

  socket.on('showSaveDialog', (browserWindow, dialogOptions, guid) => {
    report('save-dialog', { options: dialogOptions });
    socket.emit('showSaveDialogComplete' + guid, options.savePath || '');
  });
  socket.on('showOpenDialog', (browserWindow, dialogOptions, guid) => {
    report('open-dialog', { options: dialogOptions });
    socket.emit('showOpenDialogComplete' + guid, options.openPath ? [options.openPath] : []);
  });
  socket.on('showMessageBox', (...args) => {
    const guid = args[args.length - 1];
    report('message-box', { options: args[args.length - 2] });
    socket.emit('showMessageBoxComplete' + guid, [Number(options.messageBoxResponse), false]);
  });

  socket.on('shell-showItemInFolder', (fullPath) => {
    report('show-item-in-folder', { path: fullPath });
    socket.emit('shell-showItemInFolderCompleted');
  });
  socket.on('shell-openExternal', (url) => {
    report('open-external', { url });
    socket.emit('shell-openExternalCompleted', '');
  });

  socket.on('appExit', (code) => exitApp(code));
});

readline.createInterface({ input: process.stdin }).on('line', async (line) => {
  let command;
  try {
    command = JSON.parse(line);
  } catch (e) {
    report('error', { message: 'not JSON: ' + line });
    return;
  }
  if (command.ipc) {
    emit(command.ipc, [command.args]);
  } else if (command.navigate) {
    const win = windows.get(command.navigate);
    if (win) await load(win, command.url);
  } else if (command.submit) {
    const win = windows.get(command.submit);
    const form = win && /<form[^>]*method='post'[^>]*action='([^']*)'/i.exec(win.page || '');
    if (!form) {
      report('error', { message: 'no form to submit' });
      return;
    }
    const fields = new URLSearchParams();
    for (const hidden of (win.page.match(/<input type='hidden' name='[^']*' value='[^']*'\/>/g) || [])) {
      const [, name, value] = /name='([^']*)' value='([^']*)'/.exec(hidden);
      fields.set(name, value.replace(/&amp;/g, '&'));
    }
    for (const [name, value] of Object.entries(command.fields || {})) fields.set(name, value);
    await load(win, new URL(form[1], win.url).toString(), 'POST', fields.toString());
  } else if (command.close) {
    closeWindow(windows.get(command.close), 'user');
  }
});

function linkTree(from, to) {
  fs.mkdirSync(to, { recursive: true });
  for (const entry of fs.readdirSync(from, { withFileTypes: true })) {
    const source = path.join(from, entry.name);
    const target = path.join(to, entry.name);
    if (entry.isDirectory()) linkTree(source, target);
    else fs.linkSync(source, target);
  }
}

function install(folder, backendPath) {
  const bin = path.join(folder, 'app', 'resources', 'bin');
  linkTree(path.dirname(backendPath), bin);
  fs.copyFileSync(path.join(__dirname, 'updater.sh'), path.join(folder, 'updater.exe'));
  fs.chmodSync(path.join(folder, 'updater.exe'), 0o755);
  return path.join(bin, path.basename(backendPath, '.dll'));
}

server.listen(Number(options.socketPort), '127.0.0.1', () => {
  report('shell-started', { socketPort: Number(options.socketPort), webPort: Number(options.webPort), pid: process.pid });
  let backendPath = path.resolve(options.backend);
  if (options.install) backendPath = install(path.resolve(options.install), backendPath);
  const args = [`/electronPort=${options.socketPort}`, `/electronWebPort=${options.webPort}`];
  backend = backendPath.endsWith('.dll')
    ? spawn('dotnet', [backendPath, ...args], { cwd: path.dirname(backendPath), stdio: ['ignore', 'pipe', 'pipe'] })
    : spawn(backendPath, args, { cwd: path.dirname(backendPath), stdio: ['ignore', 'pipe', 'pipe'] });
  backend.stdout.on('data', (d) => process.stderr.write(d));
  backend.stderr.on('data', (d) => process.stderr.write(d));
  backend.on('exit', (code) => {
    report('backend-exited', { code });
    process.exit(0);
  });
});

process.on('SIGTERM', () => exitApp(0));
