// Copies the dist files of the npm packages in package.json under src/lib/<package>/ (git-ignored).
const fs = require('fs');
const path = require('path');
const root = path.join(__dirname, '..');
const copies = {
  'jquery': ['dist'],
  'bootstrap': ['dist'],
  'toastr': ['build'],
  'datatables.net': ['js'],
  'datatables.net-bs5': ['css', 'js'],
  'select2': ['dist'],
  'chart.js': ['dist'],
  'sweetalert': ['dist'],
  'jstree': ['dist'],
  'font-awesome': ['css', 'fonts'],
  '@mdi/font': ['css', 'fonts'],
  'moment': ['min'],
};
for (const [pkg, dirs] of Object.entries(copies)) {
  for (const dir of dirs) {
    const from = path.join(root, 'node_modules', pkg, dir);
    if (fs.existsSync(from)) fs.cpSync(from, path.join(root, 'src', 'lib', pkg.replace('@mdi/font', 'mdi'), dir), { recursive: true });
  }
}
fs.writeFileSync(path.join(root, 'src', 'lib', '.done'), new Date().toISOString());
