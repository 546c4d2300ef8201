// Stand-in for the backend server and the researcher's web page.
// The app's side of the protocol is in src/HttpManager.cs and src/SocketHandler.cs: six HTTP
// endpoints under /api/v1 and the Socket.IO namespace /socket. The researcher's web page is played
// by the /admin calls (JSON bodies), each of which emits the socket events to the device.
// Start: node server.js   (env: PORT, SCENARIO_FILE, RESULTS_DIR, ENROLL_TTL_MS, AUTH_MODE)
'use strict';

const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const busboy = require('busboy');
const { Server } = require('socket.io');
const parser = require('socket.io-parser');

const PORT = Number(process.env.PORT || 5080);
const ENROLL_TTL_MS = Number(process.env.ENROLL_TTL_MS || 120000);
const RESULTS_DIR = path.resolve(process.env.RESULTS_DIR || path.join(__dirname, 'results'));
// '' normal; 'enrolled': every device counts as enrolled; 'http-error': auth answers 500;
// 'bad-body': auth answers a body the app does not know; 'no-cookie': auth sets no cookie.
const AUTH_MODE = process.env.AUTH_MODE || '';
if (!['', 'enrolled', 'http-error', 'bad-body', 'no-cookie'].includes(AUTH_MODE)) {
  console.error(`unknown AUTH_MODE ${AUTH_MODE}`);
  process.exit(1);
}

// The app's ViewStatus enum (src/ViewStatus.cs), in order: updateStatus sends the number.
const VIEW_STATUS = ['Authentication', 'AuthenticationError', 'Enroll', 'EnrollExpired', 'EnrollError',
  'NoScenarioAssigned', 'ScenarioLoading', 'ScenarioReady', 'ScenarioLoadError', 'LowFPS', 'TimingInProgress',
  'CalibrationCanvasViewOnReady', 'CalibrationCanvasViewOn', 'Calibrationing', 'CalibrationStartFail',
  'CalibrationFinished', 'EvaluationReady', 'Evaluation', 'Play', 'Pause', 'Pause_cameraStreamError',
  'Pause_eyeTrackingError', 'Pause_vrHmdError', 'EndExperiment', 'ResultTransfer', 'AdminCalibrationFinished',
  'DummyStatus', 'ApplicationQuit', 'Calibration'];

const MIME = { '.png': 'image/png', '.jpg': 'image/jpeg', '.jpeg': 'image/jpeg', '.mp4': 'video/mp4',
  '.mov': 'video/quicktime' };

const devices = new Map();    // headset serial -> { serial, pcId, model, enrolled, auths, status }
const sessions = new Map();   // connect.sid value -> { serial, kind: 'enroll' | 'main' }
const enrollKeys = new Map(); // key number -> { key, serial, expiresAt, timer }
const failNext = new Map();   // path -> { status, body } for the next request to that path
const logs = [];              // what the log collector received
let scenario = null;          // { payload (what the app reads), media: 'type/id' -> { file, mimetype } }

// ---- scenario ----

// desc has the shape of the app's Scenario class; each scene also names its media `file`,
// resolved against baseDir. Missing ids and mimetypes are made up from the position and extension.
function loadScenario(desc, baseDir) {
  if (!desc || !Array.isArray(desc.sequence)) throw new Error('a scenario needs a sequence array');
  const media = new Map();
  const sequence = desc.sequence.map((scene, i) => {
    if (!scene.file) throw new Error(`scene ${i} has no file`);
    const file = path.resolve(baseDir, scene.file);
    fs.accessSync(file, fs.constants.R_OK);
    const item = {
      _id: String(scene._id || `scene${i + 1}`),
      elapsedTime_ms: scene.elapsedTime_ms ?? 5000,
      mimetype: scene.mimetype || MIME[path.extname(file).toLowerCase()],
      sceneType: scene.sceneType || 'fixed',
      layoutSetting: scene.layoutSetting || { startX: 0, startY: 0, endX: 1, endY: 1 },
      useCalibration: !!scene.useCalibration,
    };
    if (!item.mimetype) throw new Error(`scene ${i}: no mimetype for ${file}`);
    const key = `${item.sceneType}/${item._id}`;
    if (media.has(key)) throw new Error(`scene ${i}: ${key} twice`);
    media.set(key, { file, mimetype: item.mimetype });
    return item;
  });
  const payload = { _id: String(desc._id || crypto.randomUUID()), customName: String(desc.customName || ''), sequence };
  return { payload, media };
}

function loadScenarioFile(file) {
  return loadScenario(JSON.parse(fs.readFileSync(file, 'utf8')), path.dirname(path.resolve(file)));
}

// ---- helpers ----

function send(res, status, body, type = 'text/plain; charset=utf-8') {
  const buf = Buffer.from(body);
  res.writeHead(status, { 'Content-Type': type, 'Content-Length': buf.length });
  res.end(buf);
}

function sendJson(res, status, value) {
  send(res, status, JSON.stringify(value), 'application/json');
}

function readBody(req) {
  return new Promise((resolve, reject) => {
    const chunks = [];
    req.on('data', c => chunks.push(c));
    req.on('end', () => resolve(Buffer.concat(chunks)));
    req.on('error', reject);
  });
}

// Multipart bodies (auth and exp-result): fields become strings, files { filename, data }.
function parseForm(req, body) {
  return new Promise((resolve, reject) => {
    const form = {};
    let bb;
    try {
      bb = busboy({ headers: req.headers });
    } catch (e) {
      return reject(Object.assign(e, { status: 400 }));
    }
    bb.on('field', (name, value) => { form[name] = value; });
    bb.on('file', (name, stream, info) => {
      const chunks = [];
      stream.on('data', c => chunks.push(c));
      stream.on('end', () => { form[name] = { filename: info.filename, data: Buffer.concat(chunks) }; });
    });
    bb.on('close', () => resolve(form));
    bb.on('error', e => reject(Object.assign(e, { status: 400 })));
    bb.end(body);
  });
}

function sessionOf(cookieHeader) {
  // The app sends "connect.sid=<value>;" (Cookies.cs keeps a trailing ';').
  const m = /(?:^|;\s*)connect\.sid=([^;\s]*)/.exec(cookieHeader || '');
  const session = m && sessions.get(m[1]);
  return session ? { sid: m[1], ...session } : null;
}

function device(serial) {
  if (!devices.has(serial)) {
    devices.set(serial, { serial, pcId: '', model: '', enrolled: false, auths: 0, status: null });
  }
  return devices.get(serial);
}

function liveKeysOf(serial) {
  return [...enrollKeys.values()].filter(k => k.serial === serial);
}

function dropKey(k) {
  clearTimeout(k.timer);
  enrollKeys.delete(k.key);
}

// Emits to the connected sockets of live sessions of that kind (and device, if serial is given).
function emitTo(serial, kind, event, ...args) {
  let sent = 0;
  for (const socket of nsp.sockets.values()) {
    const s = socket.data;
    if (s.kind === kind && sessions.has(s.sid) && (!serial || s.serial === serial)) {
      socket.emit(event, ...args);
      sent++;
    }
  }
  console.log(`emit ${event} to ${sent} ${kind} socket(s)${serial ? ` of ${serial}` : ''}`);
  return sent;
}

// ---- the app's endpoints ----

function logCollectorUrl(req, res) {
  send(res, 200, `http://${req.headers.host || `127.0.0.1:${PORT}`}/collector`);
}

async function deviceAuth(req, res, body) {
  const form = await parseForm(req, body);
  const serial = form.vrHmdId;
  if (!serial) return send(res, 400, 'not enough parameter');
  if (AUTH_MODE === 'http-error') return send(res, 500, 'auth failed');
  if (AUTH_MODE === 'bad-body') return send(res, 200, 'unknown device');
  const dev = device(serial);
  dev.pcId = form.pcId || '';
  dev.model = form.vrHmdType || '';
  if (AUTH_MODE === 'enrolled') dev.enrolled = true;
  // An enrolled device's first auth since enrolment answers true, later ones already authenticated.
  const answer = !dev.enrolled ? 'not enrolled device' : dev.auths++ ? 'already authenticated' : 'true';
  // A new session replaces the device's older ones.
  for (const [sid, s] of sessions) if (s.serial === serial) sessions.delete(sid);
  const sid = crypto.randomBytes(16).toString('hex');
  sessions.set(sid, { serial, kind: dev.enrolled ? 'main' : 'enroll' });
  if (AUTH_MODE !== 'no-cookie') res.setHeader('Set-Cookie', `connect.sid=${sid}; Path=/; HttpOnly`);
  send(res, 200, answer);
}

function deviceEnroll(req, res, body, session) {
  if (devices.get(session.serial).enrolled) return send(res, 400, 'already enrolled');
  liveKeysOf(session.serial).forEach(dropKey);
  let key;
  do key = crypto.randomInt(1000, 10000); while (enrollKeys.has(key));
  const k = { key, serial: session.serial, expiresAt: Date.now() + ENROLL_TTL_MS };
  k.timer = setTimeout(() => {
    enrollKeys.delete(key);
    console.log(`enroll key ${key} of ${k.serial} expired`);
    emitTo(k.serial, 'enroll', 'enrollExpired');
  }, ENROLL_TTL_MS);
  enrollKeys.set(key, k);
  console.log(`enroll key ${key} for ${k.serial}`);
  // Both numbers: the app reads them with JSONObject.ToString(), which keeps a string's quotes.
  sendJson(res, 200, { payload: { enrollNum: key, timeToLive: Math.ceil(ENROLL_TTL_MS / 1000) } });
}

function deviceScenario(req, res) {
  // The app cuts the payload out by position: the body must end in "payload":<value>}.
  sendJson(res, 200, { payload: scenario ? scenario.payload : '' });
}

function sceneMedia(req, res, type, id) {
  const m = scenario && scenario.media.get(`${decodeURIComponent(type)}/${decodeURIComponent(id)}`);
  if (!m) return send(res, 404, 'no such scene');
  res.writeHead(200, { 'Content-Type': m.mimetype, 'Content-Length': fs.statSync(m.file).size });
  fs.createReadStream(m.file).pipe(res);
}

async function expResult(req, res, body, session) {
  const { file, metadata, scenarioId, adminFlag } = await parseForm(req, body);
  if (!file || !file.data || typeof metadata !== 'string') return send(res, 400, 'not enough parameter');
  const dir = path.join(RESULTS_DIR, `${new Date().toISOString().replace(/[:.]/g, '-')}-${crypto.randomInt(1e6)}`);
  fs.mkdirSync(dir, { recursive: true });
  const name = path.basename(file.filename || '') || 'result.csv';
  fs.writeFileSync(path.join(dir, name === 'metadata.json' ? 'result.csv' : name), file.data);
  fs.writeFileSync(path.join(dir, 'metadata.json'), metadata);
  console.log(`result of ${session.serial} saved to ${dir} (scenarioId ${scenarioId}, adminFlag ${adminFlag})`);
  send(res, 200, 'ok');
}

function collect(req, res, body) {
  const text = body.toString('utf8');
  let value = text;
  try { value = JSON.parse(text); } catch { /* kept as text */ }
  logs.push({ time: new Date().toISOString(), path: new URL(req.url, 'http://x').pathname, body: value });
  sendJson(res, 200, { ok: true });
}

// ---- the researcher's web page ----

function adminEnroll(req, res, body) {
  const k = enrollKeys.get(Number(body.key));
  if (!k) return sendJson(res, 404, { ok: false, error: `no live enroll key ${body.key}` });
  dropKey(k);
  const dev = device(k.serial);
  dev.enrolled = true;
  dev.auths = 0;
  sendJson(res, 200, { ok: true, serial: k.serial, sent: emitTo(k.serial, 'enroll', 'enrollSuccess') });
}

function adminScenario(req, res, body) {
  try {
    scenario = body.file ? loadScenarioFile(body.file) : loadScenario(body, process.cwd());
  } catch (e) {
    return sendJson(res, 400, { ok: false, error: e.message });
  }
  console.log(`scenario ${scenario.payload._id} "${scenario.payload.customName}" assigned`);
  sendJson(res, 200, { ok: true, scenario: scenario.payload, sent: emitTo(null, 'main', 'scenarioChange') });
}

function adminUnassign(req, res) {
  scenario = null;
  console.log('scenario unassigned');
  sendJson(res, 200, { ok: true, sent: emitTo(null, 'main', 'scenarioChange') });
}

function adminStart(req, res, body) {
  // ScenarioStartData's fields are all strings.
  const data = {};
  for (const f of ['testName', 'age', 'gender']) if (body[f] != null) data[f] = String(body[f]);
  sendJson(res, 200, { ok: true, sent: emitTo(body.serial, 'main', 'scenarioStart', data) });
}

function adminCommand(event) {
  return (req, res, body) => sendJson(res, 200, { ok: true, sent: emitTo(body.serial, 'main', event) });
}

function adminState(req, res) {
  const sockets = [...nsp.sockets.values()].map(s => s.data);
  const keys = [...enrollKeys.values()].map(k => ({ key: k.key, serial: k.serial,
    secondsLeft: Math.max(0, Math.ceil((k.expiresAt - Date.now()) / 1000)) }));
  sendJson(res, 200, {
    devices: [...devices.values()].map(d => ({ serial: d.serial, pcId: d.pcId, model: d.model, enrolled: d.enrolled,
      status: d.status, sockets: sockets.filter(s => s.serial === d.serial).map(s => s.kind) })),
    enrollKey: keys.length ? keys[keys.length - 1].key : null,
    enrollKeys: keys,
    scenario: scenario && scenario.payload,
    counts: { devices: devices.size, sessions: sessions.size, sockets: sockets.length, results: listResults().length,
      logs: logs.length },
  });
}

function adminDevice(req, res, body) {
  if (!body.serial) return sendJson(res, 400, { ok: false, error: 'serial needed' });
  const dev = device(String(body.serial));
  dev.enrolled = !!body.enrolled;
  dev.auths = 0;
  sendJson(res, 200, { ok: true, device: dev });
}

function adminFail(req, res, body) {
  if (!body.path) return sendJson(res, 400, { ok: false, error: 'path needed' });
  failNext.set(body.path, { status: Number(body.status || 500), body: String(body.body ?? '') });
  sendJson(res, 200, { ok: true });
}

function listResults() {
  if (!fs.existsSync(RESULTS_DIR)) return [];
  return fs.readdirSync(RESULTS_DIR, { withFileTypes: true }).filter(e => e.isDirectory()).map(e => {
    const dir = path.join(RESULTS_DIR, e.name);
    const files = fs.readdirSync(dir).map(name => ({ name, bytes: fs.statSync(path.join(dir, name)).size }));
    let metadata = null;
    try { metadata = JSON.parse(fs.readFileSync(path.join(dir, 'metadata.json'), 'utf8')); } catch { /* none */ }
    return { folder: dir, files, metadata };
  });
}

// ---- routing ----

// [method, path, handler, what it needs]: 'session' = a live connect.sid cookie, 'enrolled' = and an
// enrolled device, 'json' = a JSON body (admin calls), 'raw' = the body as bytes.
const routes = [
  ['GET', '/api/v1/device/log/', logCollectorUrl],
  ['POST', '/api/v1/device/auth/', deviceAuth, 'raw'],
  ['GET', '/api/v1/device/enroll', deviceEnroll, 'session'],
  ['GET', '/api/v1/device/scenario/', deviceScenario, 'enrolled'],
  ['GET', /^\/api\/v1\/scene\/([^/]+)\/([^/]+)$/, sceneMedia, 'enrolled'],
  ['POST', '/api/v1/exp-result/', expResult, 'enrolled'],
  ['POST', /^\/collector(\/.*)?$/, collect, 'raw'],
  ['POST', '/admin/enroll', adminEnroll, 'json'],
  ['POST', '/admin/scenario', adminScenario, 'json'],
  ['DELETE', '/admin/scenario', adminUnassign],
  ['POST', '/admin/start', adminStart, 'json'],
  ['POST', '/admin/pause', adminCommand('experimentPause'), 'json'],
  ['POST', '/admin/resume', adminCommand('experimentResume'), 'json'],
  ['POST', '/admin/device', adminDevice, 'json'],
  ['POST', '/admin/fail', adminFail, 'json'],
  ['GET', '/admin/state', adminState],
  ['GET', '/admin/logs', (req, res) => sendJson(res, 200, logs)],
  ['GET', '/admin/results', (req, res) => sendJson(res, 200, listResults())],
];

async function handle(req, res) {
  const p = new URL(req.url, 'http://x').pathname;
  res.on('finish', () => console.log(`HTTP ${req.method} ${p} ${res.statusCode}`));
  const body = await readBody(req);
  const fail = failNext.get(p);
  if (fail) {
    failNext.delete(p);
    return send(res, fail.status, fail.body);
  }
  for (const [method, pattern, handler, needs] of routes) {
    const m = typeof pattern === 'string' ? (pattern === p ? [p] : null) : pattern.exec(p);
    if (method !== req.method || !m) continue;
    if (needs === 'session' || needs === 'enrolled') {
      const session = sessionOf(req.headers.cookie);
      if (!session) return send(res, 401, 'no session');
      if (needs === 'enrolled' && !devices.get(session.serial).enrolled) return send(res, 403, 'not enrolled device');
      return m.length > 1 ? handler(req, res, ...m.slice(1)) : handler(req, res, body, session);
    }
    if (needs === 'json') {
      let json;
      try { json = body.length ? JSON.parse(body) : {}; } catch { return sendJson(res, 400, { ok: false, error: 'bad JSON' }); }
      return handler(req, res, json || {});
    }
    return handler(req, res, body);
  }
  send(res, 404, 'not found');
}

const server = http.createServer((req, res) => {
  handle(req, res).catch(e => {
    console.log(`error on ${req.method} ${req.url}: ${e.message}`);
    if (!res.headersSent) sendJson(res, e.status || 500, { ok: false, error: e.message });
  });
});

// ---- Socket.IO: the app's client speaks Engine.IO v3, so allowEIO3 ----

// The app's client ends with a disconnect that carries a payload ("1/socket,{}"), which socket.io 4
// refuses by closing the connection; and socket.io 4 hands an event on two ticks after decoding it,
// so a disconnect read with it would drop the events just before it (ApplicationQuit). A disconnect
// is decoded without its payload, once those events are handled.
class Decoder extends parser.Decoder {
  add(obj) {
    if (typeof obj === 'string' && obj.startsWith('1')) {
      setImmediate(() => super.add(obj.replace(/^1(\/[^,]*)?.*$/s, '1$1')));
    } else {
      super.add(obj);
    }
  }
}

// The device is known only by the session cookie of the handshake. A handshake without a live one
// is refused with HTTP 403, which the app's client reports as connect_error. (SocketIoClientDotNet
// 1.0.5 sends its Cookies option on the websocket transport only, not on polling requests.)
const io = new Server(server, {
  allowEIO3: true,
  parser: { Encoder: parser.Encoder, Decoder },
  allowRequest: (req, callback) => {
    const ok = !!sessionOf(req.headers.cookie);
    if (!ok) console.log(`socket refused: no session (Cookie: ${req.headers.cookie || 'none'})`);
    callback(ok ? null : 'no session', ok);
  },
});
const nsp = io.of('/socket');

nsp.use((socket, next) => {
  const session = sessionOf(socket.handshake.headers.cookie);
  if (!session) return next(new Error('no session'));
  Object.assign(socket.data, session);
  next();
});

nsp.on('connection', socket => {
  const { serial, kind } = socket.data;
  console.log(`socket connect ${kind} ${serial} ${socket.id}`);
  socket.on('disconnect', reason => console.log(`socket disconnect ${kind} ${serial} ${socket.id} (${reason})`));
  socket.on('updateStatus', status => {
    const name = typeof status === 'number' ? VIEW_STATUS[status] : String(status);
    device(serial).status = name;
    console.log(`updateStatus ${serial} ${status} ${name}`);
  });
});

if (process.env.SCENARIO_FILE) {
  try {
    scenario = loadScenarioFile(process.env.SCENARIO_FILE);
  } catch (e) {
    console.error(`SCENARIO_FILE ${process.env.SCENARIO_FILE}: ${e.message}`);
    process.exit(1);
  }
}

server.listen(PORT, '127.0.0.1', () => {
  console.log(`stub server listening on http://127.0.0.1:${server.address().port}` +
    (scenario ? ` with scenario "${scenario.payload.customName}"` : ' with no scenario'));
});
